// Stand-in (stubs/): nfsecomum, a biblioteca comum do integrador NFS-e (o host), que não se tem aqui.
// Só o que o plug-in chama: a interface IPluginSolucao pela qual o host o carrega, o log,
// o assinador XML (assinatura XML-DSig envelopada de verdade) e o aviso de operação não implementada.
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using nfsetipos;

namespace nfsecomum
{
    public interface IPluginSolucao
    {
        void Versao(ref string versao);
        void RetornaURLs(ref string producao, ref string homologacao);
        void BeltaroEnviarLoteRps(BeltaroEnviarLoteRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta);
        void BeltaroEnviarLoteRpsSincrono(BeltaroEnviarLoteRpsEnvio envio, string url, X509Certificate2 certificado, int tentativas, int intervalo, ref string resposta);
        void BeltaroConsultarLoteRps(BeltaroConsultarLoteRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta);
        void BeltaroConsultarNfseRps(BeltaroConsultarNfseRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta);
        void BeltaroConsultarNfse(BeltaroConsultarNfseEnvio envio, string url, X509Certificate2 certificado, ref string resposta);
        void BeltaroCancelarNfse(BeltaroCancelarNfseEnvio envio, string url, X509Certificate2 certificado, ref string resposta);
    }

    public static class Log
    {
        public const string ARQUIVO = "integrador.log";

        public static void WriteLine(string linha)
        {
            lock (typeof(Log))
                File.AppendAllText(ARQUIVO, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + linha + Environment.NewLine);
        }
    }

    public static class AssinadorXml
    {
        // Assina cada elemento "tag" do documento; a assinatura fica logo após o elemento, no seu pai.
        public static void AssinaXML(X509Certificate2 certificado, string tag, string atributoId, string complemento, ref XmlDocument documento)
        {
            XmlNodeList elementos = documento.GetElementsByTagName(tag, "*");
            XmlElement[] lista = new XmlElement[elementos.Count];
            for (int i = 0; i < lista.Length; i++)
                lista[i] = (XmlElement)elementos[i];

            foreach (XmlElement elemento in lista)
            {
                SignedXml assinado = new SignedXml(documento);
                assinado.SigningKey = certificado.PrivateKey;
                assinado.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigC14NTransformUrl;
                assinado.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA1Url;

                Reference referencia = new Reference(atributoId == null ? "" : "#" + elemento.GetAttribute(atributoId));
                referencia.DigestMethod = SignedXml.XmlDsigSHA1Url;
                referencia.AddTransform(new XmlDsigEnvelopedSignatureTransform());
                referencia.AddTransform(new XmlDsigC14NTransform());
                assinado.AddReference(referencia);

                KeyInfo chave = new KeyInfo();
                chave.AddClause(new KeyInfoX509Data(certificado));
                assinado.KeyInfo = chave;
                assinado.ComputeSignature();

                elemento.ParentNode.InsertAfter(documento.ImportNode(assinado.GetXml(), true), elemento);
            }
        }
    }

    public static class Rotinas
    {
        public static void OperacaoNaoImplementada(string operacao)
        {
            throw new NotImplementedException("Operação " + operacao + " não implementada neste plug-in.");
        }
    }
}
