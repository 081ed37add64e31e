/*
 * Adapts a generic NFS-e interface to an ABRASF 2.03 web service. Each public Beltaro method
 * converts the caller's nfsetipos request into the matching nfse_simpliss type, serializes it,
 * signs it with the supplied certificate and sends it, then returns the reply as XML text in the
 * caller's schema through the ref resposta string. Most operations turn the signed text back into
 * a typed object for the NfseService proxy, while the GerarNfse mode of EnviarLoteRps posts a
 * hand-built SOAP envelope through Transmite. A per-CNPJ configurator flag, gerarNFSe, switches
 * both sending and lot queries between two modes that share files under lotes\: EnviarLoteRps
 * saves each GerarNfse reply as <cnpj>.<number>, and ConsultarLoteRps reads that file back using
 * the protocol as the number. The ServicePointManager settings written here are static, so they
 * apply to the whole process.
 */
using System;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using nfse_simpliss;
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using nfsetipos;
using nfsecomum;
using Funcoes;

namespace plugins
{
	/// <summary>
	/// Descrição resumida de plugin_simpliss_blumenau.
	/// </summary>
	public class plugin_simpliss_blumenau : IPluginSolucao
	{
		/// <summary>
		/// VERSAONOVA is what Versao hands back to the host; VERSAO is used only in log lines so
		/// that each call records which plugin build handled it.
		/// </summary>
		private const string VERSAONOVA = "8";
		private const string VERSAO = "v8 16/12/2024";
		/// <summary>
		/// Copied into LoteRps.versao by ConverteEnviarLoteRpsEnvio; the GerarNfse request built by
		/// ConverteGerarNfseEnvio does not take its version from this constant.
		/// </summary>
		private const string VERSAO_ABRASF = "2.03";
		private const string CABECALHO = @"<cabecalho versao=""2.03"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns=""http://www.abrasf.org.br/nfse.xsd""><versaoDados>2.03</versaoDados></cabecalho>";
		private const string NAMESPACE = @"http://nfse.abrasf.org.br";

		/// <summary>
		/// Reports the plugin version to the host by overwriting the ref argument with VERSAONOVA,
		/// whatever it held before.
		/// </summary>
		public void Versao(ref string versao)
		{
			versao = VERSAONOVA;
		}

		/// <summary>
		/// Fills both ref arguments with fixed WSDL addresses. The production address uses plain
		/// http, so the https test in every sender attaches the client certificate only when the
		/// caller passes the homologation address.
		/// </summary>
		public void RetornaURLs(ref string producao, ref string homologacao)
		{
			producao = "http://wsblumenau.simplissweb.com.br/nfseservice.svc?wsdl";
			homologacao = "https://wshomologacaoabrasf1.simplissweb.com.br/nfseservice.svc?wsdl";
		}

        /// <summary>
        /// Server certificate callback, installed only by the lot branch of BeltaroEnviarLoteRps.
        /// It logs the certificate name and accepts the connection only when the TLS stack reported
        /// no policy errors, so a name mismatch or an untrusted chain makes the request fail.
        /// ServicePointManager.ServerCertificateValidationCallback is static, so once installed it
        /// stays in force for every later HTTPS request in the process, including those made by the
        /// other methods.
        /// </summary>
        private static bool ValidaCertificado(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            Log.WriteLine("Validando certificado: " + certificate.GetName());
            return sslPolicyErrors == SslPolicyErrors.None;
        }


		/// <summary>
		/// Sends RPS for issuance in one of two modes chosen by the configurator value gerarNFSe
		/// for the lot's CPF/CNPJ, compared after Trim and ToLower, so " SIM " also selects it. In
		/// GerarNfse mode only the first RPS of the lot is converted, signed and posted through
		/// Transmite, and a successful reply is saved to disk and reported back as if it were a lot
		/// receipt. Otherwise the whole lot goes through the proxy's RecepcionarLoteRps and the
		/// typed reply is converted to the caller's schema.
		/// </summary>
		public void BeltaroEnviarLoteRps(BeltaroEnviarLoteRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
		{
            if (Funcoes.FunGenericas.BuscaComplementosConfigurador(envio.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item, "gerarNFSe").Trim().ToLower().Equals("sim"))
            {
                Log.WriteLine("plugin_simpliss_blumenau BeltaroEnviarLoteRpsGerarNfse " + VERSAO);
                // dirLote only feeds the error message further down; the reply file itself is
                // written directly under lotes\, with the untrimmed CpfCnpj.Item folded into the
                // file name, which is the same form BeltaroConsultarLoteRps uses to rebuild it.
                string cnpj = envio.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item.Trim();
                string dirLote = @"lotes\" + cnpj + @"\";
                //transforma no objeto esperado pelo webservice
                nfse_simpliss.GerarNfseEnvio envioTrans = this.ConverteGerarNfseEnvio(envio);

                //gera o xml do objeto para assinar
                System.IO.Stream stream = new System.IO.MemoryStream(512000);
                // XmlSerializer writes an XML declaration and a GerarNfseEnvio root carrying xsi
                // and xsd namespace declarations; the Replace calls below cut those pieces out as
                // literal text so that only the inner content is signed and later placed inside
                // sis:GerarNfseEnvio by Transmite.
                XmlSerializer ser = new XmlSerializer(typeof(nfse_simpliss.GerarNfseEnvio));
                ser.Serialize(stream, envioTrans);
                // Serialize leaves the position at the end of the stream; without seeking back to
                // the start the Read would copy nothing and the buffer would stay filled with zero
                // bytes. The 512000 given to MemoryStream is only an initial capacity and does not
                // cap the payload.
                stream.Seek(0, SeekOrigin.Begin);
                byte[] buffer = new byte[stream.Length];
                stream.Read(buffer, 0, (int)stream.Length);
                string xml = Encoding.UTF8.GetString(buffer);
                // These matches depend on the exact serializer text: a declaration with no
                // encoding attribute, and the root tag with its two namespace declarations in
                // either order, hence the two variants. If the output differs in any character,
                // Replace leaves it in place and the wrapper stays in the signed document.
                xml = xml.Replace(@"<?xml version=""1.0""?>", "");
                xml = xml.Replace(@"<GerarNfseEnvio xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"">", "");
                xml = xml.Replace(@"<GerarNfseEnvio xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"">", "");
                xml = xml.Replace(@"</GerarNfseEnvio>", "");
                Log.WriteLine("ENVIO convertido\r\n" + xml);

                //assina o xml
                XmlDocument xmldoc = new XmlDocument();
                // LoadXml requires a single root element, so this succeeds only when removing the
                // wrapper leaves exactly one top-level element.
                xmldoc.LoadXml(xml);
                // Without a certificate the XML is sent unsigned. With one, AssinaXML receives the
                // element name InfDeclaracaoPrestacaoServico and the attribute name Id, matching
                // the Id that ConverteGerarNfseEnvio set to "I" plus the RPS Id.
                if (certificado != null)
                    AssinadorXml.AssinaXML(certificado, "InfDeclaracaoPrestacaoServico", "Id", null, ref xmldoc);
                xml = xmldoc.OuterXml;
                Log.WriteLine("ENVIO assinado\r\n" + xml);

                //envia para o webservice
                string xmlEnvioRetornado = string.Empty;
                // Everything from the conversion up to here runs outside any try, so a failure
                // while converting, serializing or signing reaches the caller instead of becoming
                // an E99 answer.
                try
                {
                    // Transmite returns an empty string after a WebException on the response; that
                    // empty text then fails in LoadXml below and surfaces as the E99 message of
                    // the second catch. The Replace calls peel the SOAP envelope and body tags off
                    // by exact text, so tags written with other prefixes or attributes stay in the
                    // reply.
                    xmlEnvioRetornado = this.Transmite(url, certificado, "GerarNfse", xml);
                    xmlEnvioRetornado = xmlEnvioRetornado.Replace(@"<s:Envelope xmlns:s=""http://schemas.xmlsoap.org/soap/envelope/"">", "");
                    xmlEnvioRetornado = xmlEnvioRetornado.Replace(@"<s:Body xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"">", "");
                    xmlEnvioRetornado = xmlEnvioRetornado.Replace(@"</s:Body>", "");
                    xmlEnvioRetornado = xmlEnvioRetornado.Replace(@"</s:Envelope>", "");
					// These are verbatim strings, so they strip the two-character sequences
					// backslash-R, backslash-r, backslash-N and backslash-n from the reply text,
					// not carriage return or line feed characters.
					xmlEnvioRetornado = xmlEnvioRetornado.Replace(@"\R", "");
					xmlEnvioRetornado = xmlEnvioRetornado.Replace(@"\r", "");
					xmlEnvioRetornado = xmlEnvioRetornado.Replace(@"\N", "");
                    xmlEnvioRetornado = xmlEnvioRetornado.Replace(@"\n", "");
                    Log.WriteLine("REPOSTA FORMATADA:\n" + xmlEnvioRetornado);
                }
                catch (Exception ex)
                {
                    // Reached when Transmite or the clean-up throws, for example when the request
                    // stream cannot be opened; the exception message goes into Correcao as it is,
                    // nothing is written under lotes and the method returns at once.
                    resposta = "<?xml version=\"1.0\" encoding=\"iso-8859-1\"?><EnviarLoteRpsResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>Verficiar Log do integrador para identificar erro</Mensagem><Correcao>" + ex.Message + "</Correcao></MensagemRetorno></ListaMensagemRetorno></EnviarLoteRpsResposta>";
                    return;
                }

                // Second stage: interpret the cleaned reply. Any parsing failure or missing
                // element read by index here becomes the E99 message of the catch below, with the
                // exception text in Correcao.
                try
                {
                    XmlDocument xmlRetorno = new XmlDocument();
                    xmlRetorno.LoadXml(xmlEnvioRetornado);
                    // The "*" namespace argument makes GetElementsByTagName match by local name in
                    // any namespace, so these lookups work whether or not the reply uses prefixes.
                    // Only the first match in document order of each name is used below.
                    System.Xml.XmlNodeList elemListNumero = xmlRetorno.GetElementsByTagName("Numero", "*");
                    System.Xml.XmlNodeList elemListDataEmissao = xmlRetorno.GetElementsByTagName("DataEmissao", "*");

                    // Any Numero in the reply counts as success. The reply is stored as
                    // lotes\<CpfCnpj>.<Numero> and the same Numero is reported as Protocolo, so a
                    // later BeltaroConsultarLoteRps in gerarNFSe mode, which rebuilds the name
                    // from CpfCnpj and Protocolo, finds this file. Example: CNPJ value C and first
                    // Numero 57 give the file lotes\C.57 and Protocolo 57.
                    if (null != elemListNumero && elemListNumero.Count > 0)
                    {
                        // The folder is relative to the process working directory, so the query
                        // method must run with the same working directory to find the files
                        // written here.
                        if (!Directory.Exists("lotes"))
                            Directory.CreateDirectory("lotes");

                        string NomeArquivo = envio.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item + "." + elemListNumero[0].InnerText.Trim();

                        // The writer is opened before the inner try, so a failure to create the
                        // file, such as missing rights or an invalid name, is caught by the outer
                        // catch and reported with the exception text rather than the path message;
                        // the inner catch covers only writing and closing.
                        System.IO.StreamWriter file = new System.IO.StreamWriter(@"lotes\" + NomeArquivo);
                        try
                        {
                            file.WriteLine(xmlEnvioRetornado);
                            file.Close();
                        }
                        catch
                        {
                            resposta = @"<EnviarLoteRpsResposta xmlns=""http://www.abrasf.org.br/nfse.xsd""><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>Erro acesso " + dirLote + @"</Mensagem><Correcao>Favor corrigir caminho.</Correcao></MensagemRetorno></ListaMensagemRetorno></EnviarLoteRpsResposta>";
                            file.Close();
                            return;
                        }

                        // DataRecebimento is filled from the first DataEmissao of the reply and
                        // Protocolo from its first Numero. If the reply has a Numero but no
                        // DataEmissao, the indexer returns null and the resulting
                        // NullReferenceException becomes the E99 message below.
                        resposta = @"<?xml version=""1.0"" encoding=""iso-8859-1""?><EnviarLoteRpsResposta xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns=""http://www.abrasf.org.br/nfse.xsd""><NumeroLote>" + envio.EnviarLoteRpsEnvio.LoteRps.NumeroLote.Trim() + "</NumeroLote><DataRecebimento>" + elemListDataEmissao[0].InnerText.Trim() + "</DataRecebimento><Protocolo>" + elemListNumero[0].InnerText.Trim() + "</Protocolo></EnviarLoteRpsResposta>";
                    }
                    else
                    {
                        // A reply without Numero is read as a rejection: the first Codigo,
                        // Mensagem and Correcao are copied and escaped with
                        // SecurityElement.Escape, so characters such as < and & stay valid inside
                        // the built XML. If any of the three is absent, its indexer returns null
                        // and the catch turns the exception into E99.
                        xmlRetorno.LoadXml(xmlEnvioRetornado);
                        System.Xml.XmlNodeList elemListCodigo = xmlRetorno.GetElementsByTagName("Codigo", "*");
                        System.Xml.XmlNodeList elemListMensagem = xmlRetorno.GetElementsByTagName("Mensagem", "*");
                        System.Xml.XmlNodeList elemListCorrecao = xmlRetorno.GetElementsByTagName("Correcao", "*");

                        resposta = @"<?xml version=""1.0"" encoding=""iso-8859-1""?><EnviarLoteRpsResposta xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns=""http://www.abrasf.org.br/nfse.xsd""><ListaMensagemRetorno><MensagemRetorno><Codigo>" + System.Security.SecurityElement.Escape(elemListCodigo[0].InnerText) + @"</Codigo><Mensagem>" + System.Security.SecurityElement.Escape(elemListMensagem[0].InnerText) + @"</Mensagem><Correcao>" + System.Security.SecurityElement.Escape(elemListCorrecao[0].InnerText) + @"</Correcao></MensagemRetorno></ListaMensagemRetorno></EnviarLoteRpsResposta>";
                    }
                }
                catch (Exception ex)
                {
                    resposta = "<?xml version=\"1.0\" encoding=\"iso-8859-1\"?><EnviarLoteRpsResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>Verficiar Log do integrador para identificar erro</Mensagem><Correcao>" + ex.Message + "</Correcao></MensagemRetorno></ListaMensagemRetorno></EnviarLoteRpsResposta>";
                }
            }
            else
            {
                // Lot mode: every RPS of the lot is converted and sent in one RecepcionarLoteRps
                // call, and exceptions from here on are not caught inside this method.
                Log.WriteLine("plugin_simpliss_blumenau BeltaroEnviarLoteRps " + VERSAO);
                //transforma no objeto esperado pelo webservice
                nfse_simpliss.EnviarLoteRpsEnvio envioTrans = this.ConverteEnviarLoteRpsEnvio(envio.EnviarLoteRpsEnvio, envio);

                //gera o xml do objeto para assinar
                System.IO.Stream stream = new System.IO.MemoryStream(512000);
                XmlSerializer ser = new XmlSerializer(typeof(nfse_simpliss.EnviarLoteRpsEnvio));
                ser.Serialize(stream, envioTrans);
                stream.Seek(0, SeekOrigin.Begin);
                byte[] buffer = new byte[stream.Length];
                stream.Read(buffer, 0, (int)stream.Length);
                string xml = Encoding.UTF8.GetString(buffer);
                Log.WriteLine("ENVIO convertido\r\n" + xml);

                //assina o xml
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.LoadXml(xml);
                // The InfDeclaracaoPrestacaoServico call runs before the LoteRps call, so the
                // lot-level signing works on a document that already holds whatever the first call
                // added. Both use the Id attribute, which ConverteEnviarLoteRpsEnvio prefixed with
                // "I" for each declaration and "LT" for the lot.
                if (certificado != null)
                {
                    Log.WriteLine("certificado versao: " + certificado.Version);
                    Log.WriteLine("certificado expira: " + certificado.GetExpirationDateString());
                    AssinadorXml.AssinaXML(certificado, "InfDeclaracaoPrestacaoServico", "Id", null, ref xmldoc);
                    AssinadorXml.AssinaXML(certificado, "LoteRps", "Id", null, ref xmldoc);
                }
                xml = xmldoc.OuterXml;
                Log.WriteLine("ENVIO assinado\r\n" + xml);

                // The signed text is deserialized back into EnviarLoteRpsEnvio because the
                // NfseService proxy takes a typed request, not a string; what the signing added
                // reaches the wire only as far as these generated types can hold it.
                stream = new System.IO.MemoryStream(512000);
                buffer = Encoding.UTF8.GetBytes(xml);
                stream.Write(buffer, 0, buffer.Length);
                stream.Seek(0, SeekOrigin.Begin);
                ser = new XmlSerializer(typeof(nfse_simpliss.EnviarLoteRpsEnvio));
                envioTrans = (nfse_simpliss.EnviarLoteRpsEnvio)ser.Deserialize(stream);

                //envia para o webservice
                NfseService ws = new NfseService();
                // ws.Url replaces the proxy's built-in address with the one chosen by the caller.
                ws.Url = url;
                // These ServicePointManager properties are static: Expect100Continue false sends
                // the body without waiting for a 100-continue answer, and SecurityProtocol limits
                // new connections to TLS 1.2 for the whole process.
                System.Net.ServicePointManager.Expect100Continue = false;
                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                // Installing the callback here affects every later HTTPS request in the process,
                // not only this one.
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(ValidaCertificado);
                if (url.StartsWith("https"))
                    ws.ClientCertificates.Add(certificado);

                // The raw reply is serialized only for the log; what the caller gets is the result
                // of ConverteEnviarLoteRpsResposta serialized with the caller's nfsetipos type.
                nfse_simpliss.EnviarLoteRpsResposta retorno = ws.RecepcionarLoteRps(envioTrans);
                stream = new System.IO.MemoryStream(512000);
                ser = new XmlSerializer(typeof(nfse_simpliss.EnviarLoteRpsResposta));
                ser.Serialize(stream, retorno);
                stream.Seek(0, SeekOrigin.Begin);
                buffer = new byte[stream.Length];
                stream.Read(buffer, 0, (int)stream.Length);
                xml = Encoding.UTF8.GetString(buffer);
                Log.WriteLine("RESPOSTA\r\n" + xml);
                nfsetipos.EnviarLoteRpsResposta retornoTrans = this.ConverteEnviarLoteRpsResposta(retorno);
                stream = new System.IO.MemoryStream(512000);
                ser = new XmlSerializer(typeof(nfsetipos.EnviarLoteRpsResposta));
                ser.Serialize(stream, retornoTrans);
                stream.Seek(0, SeekOrigin.Begin);
                buffer = new byte[stream.Length];
                stream.Read(buffer, 0, (int)stream.Length);
                // resposta receives the UTF-8 text of the converted reply, including the XML
                // declaration that XmlSerializer writes.
                resposta = Encoding.UTF8.GetString(buffer);
            }
		}

		/// <summary>
		/// Part of IPluginSolucao but not supported here: it logs and passes the operation name to
		/// Rotinas.OperacaoNaoImplementada, and this method itself sends nothing and does not
		/// assign resposta.
		/// </summary>
		public void BeltaroEnviarLoteRpsSincrono(BeltaroEnviarLoteRpsEnvio envio, string url, X509Certificate2 certificado, int tentativas, int intervalo, ref string resposta)
		{
            Log.WriteLine("plugin_simpliss_blumenau BeltaroEnviarLoteRpsSincrono " + VERSAO);
			Rotinas.OperacaoNaoImplementada("EnviarLoteRpsSincrono");
		}

		/// <summary>
		/// Reports the result of a lot. In gerarNFSe mode it first looks for the reply saved by
		/// BeltaroEnviarLoteRps under lotes\&lt;CpfCnpj&gt;.&lt;Protocolo&gt;; if none exists it
		/// treats the protocol as an NFS-e number and asks BeltaroConsultarNfse for the range from
		/// that number to itself. In the other mode it signs a ConsultarLoteRps request and calls
		/// the proxy. The gerarNFSe mode answers with Situacao 4 and a minimal CompNfse when a
		/// Numero is found, and with Situacao 1 and a message otherwise.
		/// </summary>
		public void BeltaroConsultarLoteRps(BeltaroConsultarLoteRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
		{
            // The flag is read for the provider's CPF/CNPJ and has to match the value that was in
            // force when the lot was sent, since the two modes keep and look up results
            // differently.
            if (Funcoes.FunGenericas.BuscaComplementosConfigurador(envio.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item, "gerarNFSe").Trim().ToLower().Equals("sim"))
            {
                Log.WriteLine("plugin_simpless_blumenau BeltaroConsultarLoteRps " + VERSAO);
                string xml = string.Empty;
                try
                {
                    // The key rebuilds the file name written by BeltaroEnviarLoteRps, whose
                    // Protocolo was the issued NFS-e number. A missing file is not an error: xml
                    // stays empty and the web service branch below runs.
                    var chave = envio.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item + "." + envio.ConsultarLoteRpsEnvio.Protocolo;
                    Log.WriteLine("chave consulta lote - " + chave);
                    if (File.Exists(@"lotes\"+ chave))
                    {
                        // Reads the whole stored reply, which BeltaroEnviarLoteRps wrote after
                        // removing the SOAP envelope and body tags.
                        System.IO.StreamReader file = new System.IO.StreamReader(@"lotes\" + chave);
                        xml = file.ReadToEnd();
                        Log.WriteLine("RESPOSTA ARQUIVO:\n" + xml);
                        file.Close();
                    }
                }
                catch (Exception ex)
                {
                    // Only opening or reading the file can fail here; the exception text is
                    // appended right after the fixed words of Mensagem, with no separator.
                    resposta = "<ConsultarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><Situacao>1</Situacao><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>Erro ao carregar arquivo" + ex.Message + "</Mensagem><Correcao>Verficiar Log do integrador para identificar erro.</Correcao></MensagemRetorno></ListaMensagemRetorno></ConsultarLoteRpsResposta>";
                    return;
                }

                try
                {
                    XmlDocument xmlRetorno = new XmlDocument();
                    System.Xml.XmlNodeList elemListNumero = null;
                    System.Xml.XmlNodeList elemListDataEmissao = null;
                    System.Xml.XmlNodeList elemListCodigoVerificacao = null;
                    System.Xml.XmlNodeList elemListIdentificacaoRps = null;
                    System.Xml.XmlNodeList elemListInfDeclaracaoPrestacaoServico = null;
                    System.Xml.XmlNodeList elemListDataEmissaoRps = null;

                    string numeroRps = "";
                    string serie = "";
                    string tipo = "";
                    string respOriginal = "";

                    //lote gravado localmente
                    if (!string.IsNullOrEmpty(xml))
                    {
                        // A stored file that is not well-formed XML fails here and ends in the
                        // outer catch with Situacao 1 and E99.
                        xmlRetorno.LoadXml(xml);
                        elemListNumero = xmlRetorno.GetElementsByTagName("Numero", "*");
                        elemListDataEmissao = xmlRetorno.GetElementsByTagName("DataEmissao", "*");
                        elemListCodigoVerificacao = xmlRetorno.GetElementsByTagName("CodigoVerificacao", "*");
                        elemListDataEmissaoRps = xmlRetorno.GetElementsByTagName("DataEmissaoRps", "*");
                        // This lookup has no namespace argument, so it matches the qualified name
                        // only; an element written with a prefix would not be found, unlike the
                        // "*" lookups around it.
                        elemListInfDeclaracaoPrestacaoServico = xmlRetorno.GetElementsByTagName("InfDeclaracaoPrestacaoServico");
                        elemListIdentificacaoRps = xmlRetorno.GetElementsByTagName("IdentificacaoRps", "*");

                        // The RPS identification is read by child position: the first, second and
                        // third child of the first IdentificacaoRps become number, series and
                        // type. A missing child makes ChildNodes return null and the exception
                        // lands in the outer catch.
                        if (elemListIdentificacaoRps.Count > 0)
                        {
                            numeroRps = elemListIdentificacaoRps[0].ChildNodes[0].InnerText;
                            serie = elemListIdentificacaoRps[0].ChildNodes[1].InnerText;
                            tipo = elemListIdentificacaoRps[0].ChildNodes[2].InnerText;
                        }

                        if (elemListInfDeclaracaoPrestacaoServico != null && elemListInfDeclaracaoPrestacaoServico.Count > 0)
                        {
                            // The second child of the first InfDeclaracaoPrestacaoServico is taken
                            // as the RPS date; only when that element is missing is DataEmissaoRps
                            // tried.
                            respOriginal = elemListInfDeclaracaoPrestacaoServico[0].ChildNodes[1].InnerText;
                        }
                        else
                        {
                            if (elemListDataEmissaoRps != null && elemListDataEmissaoRps.Count > 0)
                            {
                                respOriginal = elemListDataEmissaoRps[0].InnerText;
                            }
                        }

                        // Values shorter than 12 characters are taken as a bare date and get a
                        // midnight time: a 10-character yyyy-MM-dd value becomes
                        // yyyy-MM-ddT00:00:00. An empty value also gets the suffix and becomes
                        // just T00:00:00.
                        if (respOriginal.Length < 12)
                            respOriginal += "T00:00:00";
                    }

                    // elemListNumero is still null when no file was read, which sends control to
                    // the web service branch. With a file, Numero, CodigoVerificacao and
                    // DataEmissao come from their first matches, untrimmed and unescaped,
                    // DataEmissao also fills Competencia, and Status is written as 0.
                    if (null != elemListNumero && elemListNumero.Count > 0)
                    {
                        resposta = @"<ConsultarLoteRpsResposta xmlns=""http://www.abrasf.org.br/nfse.xsd"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xsi:schemaLocation=""nfse.xsd""><Situacao>4</Situacao><ListaNfse>" + "\n" +
                            @"<CompNfse><Nfse><InfNfse><Numero>" + elemListNumero[0].InnerText + @"</Numero><CodigoVerificacao>" + elemListCodigoVerificacao[0].InnerText + @"</CodigoVerificacao><DataEmissao>" + elemListDataEmissao[0].InnerText + @"</DataEmissao><DeclaracaoPrestacaoServico><InfDeclaracaoPrestacaoServico><Rps><IdentificacaoRps><Numero>" + numeroRps + @"</Numero><Serie>" + serie + @"</Serie><Tipo>" + tipo + @"</Tipo></IdentificacaoRps><DataEmissao>" + respOriginal + @"</DataEmissao> <Status>0</Status></Rps><Competencia>" + elemListDataEmissao[0].InnerText + @"</Competencia></InfDeclaracaoPrestacaoServico></DeclaracaoPrestacaoServico></InfNfse></Nfse></CompNfse></ListaNfse></ConsultarLoteRpsResposta>";
                    }
                    else
                    {
                        //consulta no webservice

                        //transforma no objeto esperado pelo webservice
                        nfsetipos.BeltaroConsultarNfseEnvio consultaTrans = new nfsetipos.BeltaroConsultarNfseEnvio();

                        // The lot query becomes a range query for a single note: Protocolo is both
                        // NumeroNfseInicial and NumeroNfseFinal and no page is requested. Ambiente
                        // and credentials are carried over, although BeltaroConsultarNfse reads
                        // only ConsultarNfseFaixaEnvio, whose numbers ConverteConsultarNfseEnvio
                        // shortens only when both exceed 11 characters.
                        consultaTrans.Ambiente = envio.Ambiente;
                        consultaTrans.Credenciais = new nfsetipos.tcCredenciais()
                        {
                            Senha = envio.Credenciais.Senha,
                            Usuario = envio.Credenciais.Usuario
                        };
                        consultaTrans.ConsultarNfseFaixaEnvio = new nfsetipos.ConsultarNfseFaixaEnvio()
                        {
                            Prestador = new nfsetipos.tcIdentificacaoPrestador
                            {
                                InscricaoMunicipal = envio.ConsultarLoteRpsEnvio.Prestador.InscricaoMunicipal,
                                CpfCnpj = new nfsetipos.tcCpfCnpj
                                {
                                    Item = envio.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item
                                }
                            },
                            Pagina = null,
                            Faixa = new nfsetipos.ConsultarNfseFaixaEnvioFaixa
                            {
                                NumeroNfseInicial = envio.ConsultarLoteRpsEnvio.Protocolo,
                                NumeroNfseFinal = envio.ConsultarLoteRpsEnvio.Protocolo
                            }
                        };

                        // BeltaroConsultarNfse overwrites resposta with its own
                        // ConsultarNfseFaixaResposta text, either one rebuilt note or the first
                        // server message, which is parsed again below. Exceptions it raises before
                        // its own try, such as a failed web service call, reach the outer catch of
                        // this method.
                        BeltaroConsultarNfse(consultaTrans, url, certificado, ref resposta);

                        try
                        {
                            xmlRetorno.LoadXml(resposta);
                            elemListNumero = xmlRetorno.GetElementsByTagName("Numero", "*");
                            elemListDataEmissao = xmlRetorno.GetElementsByTagName("DataEmissao", "*");
                            elemListCodigoVerificacao = xmlRetorno.GetElementsByTagName("CodigoVerificacao", "*");
                            elemListIdentificacaoRps = xmlRetorno.GetElementsByTagName("IdentificacaoRps", "*");
                            elemListInfDeclaracaoPrestacaoServico = xmlRetorno.GetElementsByTagName("InfDeclaracaoPrestacaoServico");

                            // In the text built by BeltaroConsultarNfse the children of
                            // IdentificacaoRps are Numero, Serie and Tipo, with Serie fixed to E
                            // and Tipo fixed to 1, so those are the values read here by position.
                            if (elemListIdentificacaoRps.Count > 0)
                            {
                                numeroRps = elemListIdentificacaoRps[0].ChildNodes[0].InnerText;
                                serie = elemListIdentificacaoRps[0].ChildNodes[1].InnerText;
                                tipo = elemListIdentificacaoRps[0].ChildNodes[2].InnerText;

                            }

                            // In that same text InfDeclaracaoPrestacaoServico has Rps and then
                            // Competencia as children, so respOriginal becomes the Competencia
                            // value, which there equals the note's DataEmissao. DataEmissaoRps is
                            // not looked up again in this branch.
                            if (elemListInfDeclaracaoPrestacaoServico != null && elemListInfDeclaracaoPrestacaoServico.Count > 0)
                            {
                                respOriginal = elemListInfDeclaracaoPrestacaoServico[0].ChildNodes[1].InnerText;
                            }
                            else
                            {
                                if (elemListDataEmissaoRps != null && elemListDataEmissaoRps.Count > 0)
                                {
                                    respOriginal = elemListDataEmissaoRps[0].InnerText;
                                }
                            }

                            if (respOriginal.Length < 12)
                                respOriginal += "T00:00:00";

                            // The first Numero of BeltaroConsultarNfse's text is the NFS-e number,
                            // since InfNfse/Numero comes before IdentificacaoRps/Numero. The
                            // values read from the reply are trimmed, the other elements hold
                            // fixed filler values (zeros, x, xx), and Status is written as 1,
                            // unlike the stored-file answer above, which writes 0.
                            if (null != elemListNumero && elemListNumero.Count > 0)
                            {
                                resposta = @"<ConsultarLoteRpsResposta xmlns=""http://www.abrasf.org.br/nfse.xsd""><Situacao>4</Situacao><ListaNfse><CompNfse><Nfse versao=""2.00""><InfNfse><Numero>" + elemListNumero[0].InnerText.Trim() + @"</Numero><CodigoVerificacao>" + elemListCodigoVerificacao[0].InnerText.Trim() + @"</CodigoVerificacao><DataEmissao>" + elemListDataEmissao[0].InnerText.Trim() +
                                    @"</DataEmissao><ValoresNfse><ValorLiquidoNfse>0</ValorLiquidoNfse></ValoresNfse><EnderecoPrestadorServico /><OrgaoGerador><CodigoMunicipio>0</CodigoMunicipio><Uf>xx</Uf></OrgaoGerador><DeclaracaoPrestacaoServico><InfDeclaracaoPrestacaoServico><Rps><IdentificacaoRps><Numero>" + numeroRps + @"</Numero><Serie>" + serie + @"</Serie><Tipo>" + tipo + @"</Tipo></IdentificacaoRps><DataEmissao>" + respOriginal + @"</DataEmissao> <Status>1</Status></Rps><Competencia>" + elemListDataEmissao[0].InnerText.Trim() +
                                    @"</Competencia><Servico><Valores><ValorServicos>0</ValorServicos></Valores><IssRetido>1</IssRetido><ItemListaServico>x</ItemListaServico><Discriminacao>x</Discriminacao><CodigoMunicipio>0</CodigoMunicipio><ExigibilidadeISS>1</ExigibilidadeISS></Servico><Prestador /><OptanteSimplesNacional>1</OptanteSimplesNacional><IncentivoFiscal>1</IncentivoFiscal></InfDeclaracaoPrestacaoServico></DeclaracaoPrestacaoServico></InfNfse></Nfse></CompNfse></ListaNfse></ConsultarLoteRpsResposta>";
                            }
                            else
                            {
                                // No Numero means BeltaroConsultarNfse produced a message list;
                                // the first Codigo, Mensagem and Correcao are escaped and wrapped
                                // with Situacao 1. Its own exception answer has no Correcao
                                // element, so that case reads a null node and ends in the catch
                                // below with the new exception's message.
                                xmlRetorno.LoadXml(resposta);
                                System.Xml.XmlNodeList elemListCodigo = xmlRetorno.GetElementsByTagName("Codigo", "*");
                                System.Xml.XmlNodeList elemListMensagem = xmlRetorno.GetElementsByTagName("Mensagem", "*");
                                System.Xml.XmlNodeList elemListCorrecao = xmlRetorno.GetElementsByTagName("Correcao", "*");

                                resposta = @"<ConsultarLoteRpsResposta xmlns=""http://www.abrasf.org.br/nfse.xsd""><Situacao>1</Situacao><ListaMensagemRetorno><MensagemRetorno><Codigo>" + System.Security.SecurityElement.Escape(elemListCodigo[0].InnerText) + @"</Codigo><Mensagem>" + System.Security.SecurityElement.Escape(elemListMensagem[0].InnerText) + @"</Mensagem><Correcao>" + System.Security.SecurityElement.Escape(elemListCorrecao[0].InnerText) + @"</Correcao></MensagemRetorno></ListaMensagemRetorno></ConsultarLoteRpsResposta>";
                            }
                        }
                        catch (Exception ex)
                        {
                            // Reached when the reparsed text lacks an element read by index;
                            // Mensagem carries the exception text and Situacao is 1.
                            resposta = "<ConsultarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><Situacao>1</Situacao><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>" + ex.Message + "</Mensagem><Correcao>Verficiar Log do integrador para identificar erro.</Correcao></MensagemRetorno></ListaMensagemRetorno></ConsultarLoteRpsResposta>";
                        }

                    }
                }
                catch (Exception ex)
                {
                    // Outer catch of the gerarNFSe mode: it covers parsing the stored file,
                    // building the answer from it, and any exception BeltaroConsultarNfse throws
                    // outside its own try.
                    resposta = "<ConsultarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><Situacao>1</Situacao><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>" + ex.Message + "</Mensagem><Correcao>Verficiar Log do integrador para identificar erro.</Correcao></MensagemRetorno></ListaMensagemRetorno></ConsultarLoteRpsResposta>";
                }
            }
            else
            {
                // Lot mode: a request with the provider and the protocol is signed over the
                // Prestador element, with no Id attribute name, and sent through the proxy.
                Log.WriteLine("plugin_simpliss_blumenau BeltaroConsultarLoteRps " + VERSAO);
                //transforma no objeto esperado pelo webservice
                nfse_simpliss.ConsultarLoteRpsEnvio envioTrans = this.ConverteConsultarLoteRpsEnvio(envio.ConsultarLoteRpsEnvio);

                //gera o xml do objeto para assinar
                System.IO.Stream stream = new System.IO.MemoryStream(512000);
                XmlSerializer ser = new XmlSerializer(typeof(nfse_simpliss.ConsultarLoteRpsEnvio));
                ser.Serialize(stream, envioTrans);
                stream.Seek(0, SeekOrigin.Begin);
                byte[] buffer = new byte[stream.Length];
                stream.Read(buffer, 0, (int)stream.Length);
                string xml = Encoding.UTF8.GetString(buffer);
                Log.WriteLine("ENVIO convertido\r\n" + xml);

                //assina o xml
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.LoadXml(xml);
                if (certificado != null)
                {
                    Log.WriteLine("certificado versao: " + certificado.Version);
                    Log.WriteLine("certificado expira: " + certificado.GetExpirationDateString());
                    AssinadorXml.AssinaXML(certificado, "Prestador", null, null, ref xmldoc);
                }
                xml = xmldoc.OuterXml;
                Log.WriteLine("ENVIO assinado\r\n" + xml);

                // Same round trip as when sending a lot: the signed text is turned back into a
                // typed ConsultarLoteRpsEnvio because the proxy takes objects.
                stream = new System.IO.MemoryStream(512000);
                buffer = Encoding.UTF8.GetBytes(xml);
                stream.Write(buffer, 0, buffer.Length);
                stream.Seek(0, SeekOrigin.Begin);
                ser = new XmlSerializer(typeof(nfse_simpliss.ConsultarLoteRpsEnvio));
                envioTrans = (nfse_simpliss.ConsultarLoteRpsEnvio)ser.Deserialize(stream);

                //envia para o webservice
                NfseService ws = new NfseService();
                ws.Url = url;
                System.Net.ServicePointManager.Expect100Continue = false;
                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                // No server certificate callback is installed in this method; whichever callback
                // ServicePointManager already holds applies.
                if (url.StartsWith("https"))
                    ws.ClientCertificates.Add(certificado);

                // The proxy call is outside the try below, so transport and SOAP faults reach the
                // caller.
                nfse_simpliss.ConsultarLoteRpsResposta retorno = ws.ConsultarLoteRps(envioTrans);
                stream = new System.IO.MemoryStream(512000);
                ser = new XmlSerializer(typeof(nfse_simpliss.ConsultarLoteRpsResposta));
                ser.Serialize(stream, retorno);
                stream.Seek(0, SeekOrigin.Begin);
                buffer = new byte[stream.Length];
                stream.Read(buffer, 0, (int)stream.Length);
                xml = Encoding.UTF8.GetString(buffer);
                Log.WriteLine("RESPOSTA\r\n" + xml);

                try
                {
                    XmlDocument xmlRetorno = new XmlDocument();
                    xmlRetorno.LoadXml(xml);
                    // These lookups omit the namespace argument and therefore match by qualified
                    // name only, unlike the "*" lookups used elsewhere.
                    System.Xml.XmlNodeList elemListNumero = xmlRetorno.GetElementsByTagName("Numero");
                    System.Xml.XmlNodeList elemListDataEmissao = xmlRetorno.GetElementsByTagName("DataEmissao");
                    System.Xml.XmlNodeList elemListCodigoVerificacao = xmlRetorno.GetElementsByTagName("CodigoVerificacao");
                    System.Xml.XmlNodeList elemListSerie = xmlRetorno.GetElementsByTagName("Serie");
                    System.Xml.XmlNodeList elemListTipo = xmlRetorno.GetElementsByTagName("Tipo");

                    // elemNumeroRps is searched in xmldoc with the ABRASF namespace bound to the
                    // ns prefix; when nothing matches, the RPS number falls back to the second
                    // Numero of the response, and a response with only one Numero makes that null
                    // and ends in the E97 catch.
                    var nsmgr = new XmlNamespaceManager(xmldoc.NameTable);
                    nsmgr.AddNamespace("ns", "http://www.abrasf.org.br/nfse.xsd");
                    var elemNumeroRps = xmldoc.SelectSingleNode("//ns:IdentificacaoRps/ns:Numero", nsmgr);

                    // A Numero anywhere in the response counts as a found note and yields Situacao
                    // 4 with one CompNfse; Serie and Tipo are the first such elements of the
                    // response, and its first DataEmissao fills the note date, the RPS date and
                    // Competencia.
                    if (null != elemListNumero && elemListNumero.Count > 0)
                    {
                        var numeroRps = elemNumeroRps != null ? elemNumeroRps.InnerText : elemListNumero[1].InnerText;
                        resposta = @"<ConsultarLoteRpsResposta xmlns=""http://www.abrasf.org.br/nfse.xsd"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xsi:schemaLocation=""nfse.xsd""><Situacao>4</Situacao><ListaNfse>" + "\n" +
                            @"<CompNfse><Nfse><InfNfse><Numero>" + elemListNumero[0].InnerText + @"</Numero><CodigoVerificacao>" + elemListCodigoVerificacao[0].InnerText + @"</CodigoVerificacao><DataEmissao>" + elemListDataEmissao[0].InnerText + @"</DataEmissao><DeclaracaoPrestacaoServico><InfDeclaracaoPrestacaoServico><Rps><IdentificacaoRps><Numero>" + numeroRps + @"</Numero><Serie>" + elemListSerie[0].InnerText + @"</Serie><Tipo>" + elemListTipo[0].InnerText + @"</Tipo></IdentificacaoRps><DataEmissao>" + elemListDataEmissao[0].InnerText + @"</DataEmissao> <Status>0</Status></Rps><Competencia>" + elemListDataEmissao[0].InnerText + @"</Competencia></InfDeclaracaoPrestacaoServico></DeclaracaoPrestacaoServico></InfNfse></Nfse></CompNfse></ListaNfse></ConsultarLoteRpsResposta>";
                    }
                    else
                    {
                        // Without a Numero the typed response goes through
                        // ConverteConsultarLoteRpsResposta, which keeps the server's Situacao for
                        // message lists; a null Item there throws and becomes E97.
                        nfsetipos.ConsultarLoteRpsResposta retornoTrans = this.ConverteConsultarLoteRpsResposta(retorno);
                        stream = new System.IO.MemoryStream(512000);
                        ser = new XmlSerializer(typeof(nfsetipos.ConsultarLoteRpsResposta));
                        ser.Serialize(stream, retornoTrans);
                        stream.Seek(0, SeekOrigin.Begin);
                        buffer = new byte[stream.Length];
                        stream.Read(buffer, 0, (int)stream.Length);
                        resposta = Encoding.UTF8.GetString(buffer);
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions while reading the response, including the fallback index and the
                    // conversion, give Codigo E97 with the exception text as Mensagem and no
                    // Correcao element.
                    resposta = "<ConsultarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno><Codigo>E97</Codigo><Mensagem>" + ex.Message + "</Mensagem></MensagemRetorno></ListaMensagemRetorno></ConsultarLoteRpsResposta>";
                }
            }
		}

        /// <summary>
        /// Looks up the note issued for one RPS, identified by number, series and type. The request
        /// is signed over Prestador and sent with ConsultarNfseRps; the reply is reduced to a
        /// minimal CompNfse with Tipo fixed to 1 and Status 1, or converted to the caller's schema
        /// when it has no Numero. Failures while reading the reply become a fixed E99 message,
        /// while failures before or during the call propagate.
        /// </summary>
        public void BeltaroConsultarNfseRps(BeltaroConsultarNfseRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
		{
            Log.WriteLine("plugin_simpliss_blumenau BeltaroConsultarNfseRps " + VERSAO);
            //transforma no objeto esperado pelo webservice
			nfse_simpliss.ConsultarNfseRpsEnvio envioTrans = this.ConverteConsultarNfseRpsEnvio(envio.ConsultarNfseRpsEnvio);

            //gera o xml do objeto para assinar
            System.IO.Stream stream = new System.IO.MemoryStream(512000);
            XmlSerializer ser = new XmlSerializer(typeof(nfse_simpliss.ConsultarNfseRpsEnvio));
            ser.Serialize(stream, envioTrans);
            stream.Seek(0, SeekOrigin.Begin);
            byte[] buffer = new byte[stream.Length];
            stream.Read(buffer, 0, (int)stream.Length);
            string xml = Encoding.UTF8.GetString(buffer);
            Log.WriteLine("ENVIO convertido\r\n" + xml);

            //assina o xml
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(xml);
            if (certificado != null)
            {
                Log.WriteLine("certificado versao: " + certificado.Version);
                Log.WriteLine("certificado expira: " + certificado.GetExpirationDateString());
                AssinadorXml.AssinaXML(certificado, "Prestador", null, null, ref xmldoc);
            }
            xml = xmldoc.OuterXml;
            Log.WriteLine("ENVIO assinado\r\n" + xml);

            // The signed text is deserialized back into ConsultarNfseRpsEnvio for the proxy, as in
            // the other senders.
            stream = new System.IO.MemoryStream(512000);
            buffer = Encoding.UTF8.GetBytes(xml);
            stream.Write(buffer, 0, buffer.Length);
            stream.Seek(0, SeekOrigin.Begin);
            ser = new XmlSerializer(typeof(nfse_simpliss.ConsultarNfseRpsEnvio));
            envioTrans = (nfse_simpliss.ConsultarNfseRpsEnvio)ser.Deserialize(stream);

            //envia para o webservice
            NfseService ws = new NfseService();
            ws.Url = url;
            System.Net.ServicePointManager.Expect100Continue = false;
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            if (url.StartsWith("https"))
                ws.ClientCertificates.Add(certificado);
                
            // The call sits outside the try, so a failed request reaches the caller instead of the
            // E99 answer.
            nfse_simpliss.ConsultarNfseRpsResposta retorno = ws.ConsultarNfseRps(envioTrans);
            stream = new System.IO.MemoryStream(512000);
            ser = new XmlSerializer(typeof(nfse_simpliss.ConsultarNfseRpsResposta));
            ser.Serialize(stream, retorno);
            stream.Seek(0, SeekOrigin.Begin);
            buffer = new byte[stream.Length];
            stream.Read(buffer, 0, (int)stream.Length);
            xml = Encoding.UTF8.GetString(buffer);
            Log.WriteLine("RESPOSTA\r\n" + xml);
            try
            {
                // xmldoc is reloaded with the response, so the XPath below searches the reply and
                // no longer the signed request.
                xmldoc.LoadXml(xml);
                System.Xml.XmlNodeList elemListDataEmissao = xmldoc.GetElementsByTagName("DataEmissao", "*");
                System.Xml.XmlNodeList elemListNumero = xmldoc.GetElementsByTagName("Numero", "*");
                System.Xml.XmlNodeList elemListSerie = xmldoc.GetElementsByTagName("Serie", "*");
                System.Xml.XmlNodeList elemListCodigoVerificacao = xmldoc.GetElementsByTagName("CodigoVerificacao", "*");

                var nsmgr = new XmlNamespaceManager(xmldoc.NameTable);
                nsmgr.AddNamespace("ns", "http://www.abrasf.org.br/nfse.xsd");

                var elemNumeroRps = xmldoc.SelectSingleNode("//ns:IdentificacaoRps/ns:Numero", nsmgr);

                if (null != elemListNumero && elemListNumero.Count > 0)
                {
                    // The first Numero in document order goes out as the NFS-e number; the RPS
                    // number comes from IdentificacaoRps/Numero in the ABRASF namespace, or from
                    // the second Numero when that path does not match, for example when the reply
                    // uses no namespace. A reply with a single Numero and no match makes the
                    // fallback null and ends in the catch.
                    var numeroRps =  elemNumeroRps != null ? elemNumeroRps.InnerText : elemListNumero[1].InnerText;

                    // Serie is the first Serie element of the reply, and its first DataEmissao
                    // feeds the note date, the RPS date and Competencia alike. Values are copied
                    // untrimmed and unescaped.
                    resposta = @"<ConsultarNfseRpsResposta xmlns=""http://www.abrasf.org.br/nfse.xsd""><CompNfse><Nfse><InfNfse><Numero>" + elemListNumero[0].InnerText + @"</Numero><CodigoVerificacao>" + elemListCodigoVerificacao[0].InnerText + @"</CodigoVerificacao><DataEmissao>" + elemListDataEmissao[0].InnerText + @"</DataEmissao><DeclaracaoPrestacaoServico><InfDeclaracaoPrestacaoServico><Rps><IdentificacaoRps><Numero>" + numeroRps + @"</Numero><Serie>" + elemListSerie[0].InnerText + @"</Serie><Tipo>1</Tipo></IdentificacaoRps><DataEmissao>" + elemListDataEmissao[0].InnerText + @"</DataEmissao><Status>1</Status></Rps><Competencia>" + elemListDataEmissao[0].InnerText + @"</Competencia></InfDeclaracaoPrestacaoServico></DeclaracaoPrestacaoServico></InfNfse></Nfse></CompNfse></ConsultarNfseRpsResposta>";
                }
                else
                {
                    // Reached for replies without any Numero; ConverteConsultarNfseRpsResposta
                    // maps either a message list or a CompNfse, and leaves dest.Item unset for any
                    // other Item type.
                    nfsetipos.ConsultarNfseRpsResposta retornoTrans = this.ConverteConsultarNfseRpsResposta(retorno);
                    stream = new System.IO.MemoryStream(512000);
                    ser = new XmlSerializer(typeof(nfsetipos.ConsultarNfseRpsResposta));
                    ser.Serialize(stream, retornoTrans);
                    stream.Seek(0, SeekOrigin.Begin);
                    buffer = new byte[stream.Length];
                    stream.Read(buffer, 0, (int)stream.Length);
                    resposta = Encoding.UTF8.GetString(buffer);
                    Log.WriteLine("RESPOSTA convertida\r\n" + xml);
                }
            }
            catch (Exception ex)
            {
                // The fixed message in resposta does not carry the exception text, which goes only
                // to the log line above.
                Log.WriteLine("Nota com erro 2: catch " + ex.Message);
                resposta = "<ConsultarNfseRpsResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>Erro de exceção no plugin_issintegra</Mensagem><Correcao>Verficiar Log do integrador para identificar erro.</Correcao></MensagemRetorno></ListaMensagemRetorno></ConsultarNfseRpsResposta>";
            }

		}
		/// <summary>
		/// Range query of notes. The range numbers may be shortened by ConverteConsultarNfseEnvio,
		/// the request is signed over Prestador and sent with ConsultarNfseFaixa, and the reply is
		/// rebuilt either as one CompNfse from the first matches, with Serie E, Tipo 1 and Status
		/// 1, or as the first server message. Only one note is reported even when the range returns
		/// several, and BeltaroConsultarLoteRps relies on this exact layout when it parses resposta
		/// again.
		/// </summary>
		public void BeltaroConsultarNfse(nfsetipos.BeltaroConsultarNfseEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
		{
            Log.WriteLine("plugin_simpliss_blumenau BeltaroConsultarNfse " + VERSAO);
            //transforma no objeto esperado pelo webservice
            nfse_simpliss.ConsultarNfseFaixaEnvio envioTrans = this.ConverteConsultarNfseEnvio(envio.ConsultarNfseFaixaEnvio);

            //gera o xml do objeto para assinar
            System.IO.Stream stream = new System.IO.MemoryStream(512000);
            XmlSerializer ser = new XmlSerializer(typeof(nfse_simpliss.ConsultarNfseFaixaEnvio));
            ser.Serialize(stream, envioTrans);
            stream.Seek(0, SeekOrigin.Begin);
            byte[] buffer = new byte[stream.Length];
            stream.Read(buffer, 0, (int)stream.Length);
            string xml = Encoding.UTF8.GetString(buffer);
            Log.WriteLine("ENVIO convertido\r\n" + xml);

            //assina o xml
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(xml);
            if (certificado != null)
            {
                Log.WriteLine("certificado versao: " + certificado.Version);
                Log.WriteLine("certificado expira: " + certificado.GetExpirationDateString());
                AssinadorXml.AssinaXML(certificado, "Prestador", null, null, ref xmldoc);
            }
            xml = xmldoc.OuterXml;
            Log.WriteLine("ENVIO assinado\r\n" + xml);

            stream = new System.IO.MemoryStream(512000);
            buffer = Encoding.UTF8.GetBytes(xml);
            stream.Write(buffer, 0, buffer.Length);
            stream.Seek(0, SeekOrigin.Begin);
            ser = new XmlSerializer(typeof(nfse_simpliss.ConsultarNfseFaixaEnvio));
            envioTrans = (nfse_simpliss.ConsultarNfseFaixaEnvio)ser.Deserialize(stream);

            //envia para o webservice
            NfseService ws = new NfseService();
            ws.Url = url;
            System.Net.ServicePointManager.Expect100Continue = false;
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            if (url.StartsWith("https"))
                ws.ClientCertificates.Add(certificado);

            // As in the other senders, the proxy call is outside the try, so its exceptions reach
            // the caller, including BeltaroConsultarLoteRps.
            nfse_simpliss.ConsultarNfseFaixaResposta retorno = ws.ConsultarNfseFaixa(envioTrans);
            stream = new System.IO.MemoryStream(512000);
            ser = new XmlSerializer(typeof(nfse_simpliss.ConsultarNfseFaixaResposta));
            ser.Serialize(stream, retorno);
            stream.Seek(0, SeekOrigin.Begin);
            buffer = new byte[stream.Length];
            stream.Read(buffer, 0, (int)stream.Length);
            xml = Encoding.UTF8.GetString(buffer);
            Log.WriteLine("RESPOSTA\r\n" + xml);

            try
            {
                xmldoc.LoadXml(xml);
                // These lookups match by local name in any namespace; the first match of each name
                // is used.
                System.Xml.XmlNodeList elemListDataEmissao = xmldoc.GetElementsByTagName("DataEmissao", "*");
                System.Xml.XmlNodeList elemListNumero = xmldoc.GetElementsByTagName("Numero", "*");
                System.Xml.XmlNodeList elemListCodigoVerificacao = xmldoc.GetElementsByTagName("CodigoVerificacao", "*");

                var nsmgr = new XmlNamespaceManager(xmldoc.NameTable);
                nsmgr.AddNamespace("ns", "http://www.abrasf.org.br/nfse.xsd");

                var elemNumeroRps = xmldoc.SelectSingleNode("//ns:IdentificacaoRps/ns:Numero", nsmgr);

                xml = "";
                if (null != elemListNumero && elemListNumero.Count > 0)
                {

                    // The RPS number comes from the namespaced XPath when it matches and otherwise
                    // from the second Numero of the reply; with a single Numero the fallback is
                    // null and the catch produces the E99 answer.
                    var numeroRps = elemNumeroRps != null ? elemNumeroRps.InnerText : elemListNumero[1].InnerText;
                    resposta = @"<ConsultarNfseFaixaResposta xmlns=""http://www.abrasf.org.br/nfse.xsd""><ListaNfse><CompNfse><Nfse><InfNfse><Numero>" + elemListNumero[0].InnerText + @"</Numero><CodigoVerificacao>" + elemListCodigoVerificacao[0].InnerText + @"</CodigoVerificacao><DataEmissao>" + elemListDataEmissao[0].InnerText + @"</DataEmissao><DeclaracaoPrestacaoServico><InfDeclaracaoPrestacaoServico><Rps><IdentificacaoRps><Numero>" + numeroRps + @"</Numero><Serie>E</Serie><Tipo>1</Tipo></IdentificacaoRps><DataEmissao>" + elemListDataEmissao[0].InnerText + @"</DataEmissao><Status>1</Status></Rps><Competencia>" + elemListDataEmissao[0].InnerText + @"</Competencia></InfDeclaracaoPrestacaoServico></DeclaracaoPrestacaoServico></InfNfse></Nfse></CompNfse></ListaNfse></ConsultarNfseFaixaResposta>";
                }
                else
                {
                    // No Numero means the reply is read as an error; the first Codigo, Mensagem
                    // and Correcao are escaped. If any of them is missing, its null node throws
                    // and the catch answers instead.
                    System.Xml.XmlNodeList elemListCodigo = xmldoc.GetElementsByTagName("Codigo", "*");
                    System.Xml.XmlNodeList elemListMensagem = xmldoc.GetElementsByTagName("Mensagem", "*");
                    System.Xml.XmlNodeList elemListCorrecao = xmldoc.GetElementsByTagName("Correcao", "*");

                    resposta = @"<ConsultarNfseFaixaResposta xmlns=""http://www.abrasf.org.br/nfse.xsd""><ListaMensagemRetorno><MensagemRetorno><Codigo>" + System.Security.SecurityElement.Escape(elemListCodigo[0].InnerText) + @"</Codigo><Mensagem>" + System.Security.SecurityElement.Escape(elemListMensagem[0].InnerText) + @"</Mensagem><Correcao>" + System.Security.SecurityElement.Escape(elemListCorrecao[0].InnerText) + @"</Correcao></MensagemRetorno></ListaMensagemRetorno></ConsultarNfseFaixaResposta>";
                }

            }
            catch (Exception ex)
            {
                // The catch answer has Codigo and Mensagem but no Correcao element, which matters
                // to BeltaroConsultarLoteRps when it parses this text.
                resposta = "<ConsultarNfseFaixaResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>" + ex.Message + "</Mensagem></MensagemRetorno></ListaMensagemRetorno></ConsultarNfseFaixaResposta>";
            }
		}
		/// <summary>
		/// Cancels one note. The request is signed over InfPedidoCancelamento by its Id attribute
		/// and sent with CancelarNfse. The reply is rebuilt as a cancellation confirmation when it
		/// contains any Numero, and converted by ConverteCancelarNfseResposta otherwise.
		/// </summary>
		public void BeltaroCancelarNfse(nfsetipos.BeltaroCancelarNfseEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
		{
            Log.WriteLine("plugin_simpliss_blumenau BeltaroCancelarNfse " + VERSAO);
            //transforma no objeto esperado pelo webservice
            nfse_simpliss.CancelarNfseEnvio envioTrans = this.ConverteCancelarNfseEnvio(envio.CancelarNfseEnvio);

            //gera o xml do objeto para assinar
            System.IO.Stream stream = new System.IO.MemoryStream(512000);
            XmlSerializer ser = new XmlSerializer(typeof(nfse_simpliss.CancelarNfseEnvio));
            ser.Serialize(stream, envioTrans);
            stream.Seek(0, SeekOrigin.Begin);
            byte[] buffer = new byte[stream.Length];
            stream.Read(buffer, 0, (int)stream.Length);
            string xml = Encoding.UTF8.GetString(buffer);
            Log.WriteLine("ENVIO convertido\r\n" + xml);

            //assina o xml
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(xml);
            // The Id used here is the one ConverteCancelarNfseEnvio copied unchanged from the
            // caller's request.
            AssinadorXml.AssinaXML(certificado, "InfPedidoCancelamento", "Id", null, ref xmldoc);
            xml = xmldoc.OuterXml;
            Log.WriteLine("ENVIO assinado\r\n" + xml);

            stream = new System.IO.MemoryStream(512000);
            buffer = Encoding.UTF8.GetBytes(xml);
            stream.Write(buffer, 0, buffer.Length);
            stream.Seek(0, SeekOrigin.Begin);
            ser = new XmlSerializer(typeof(nfse_simpliss.CancelarNfseEnvio));
            envioTrans = (nfse_simpliss.CancelarNfseEnvio)ser.Deserialize(stream);

            //envia para o webservice
            NfseService ws = new NfseService();
            ws.Url = url;
            System.Net.ServicePointManager.Expect100Continue = false;
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            if (url.StartsWith("https"))
                ws.ClientCertificates.Add(certificado);

            // The call is outside the try, so transport and SOAP faults reach the caller.
            nfse_simpliss.CancelarNfseResposta retorno = ws.CancelarNfse(envioTrans);
            stream = new System.IO.MemoryStream(512000);
            ser = new XmlSerializer(typeof(nfse_simpliss.CancelarNfseResposta));
            ser.Serialize(stream, retorno);
            stream.Seek(0, SeekOrigin.Begin);
            buffer = new byte[stream.Length];
            stream.Read(buffer, 0, (int)stream.Length);
            xml = Encoding.UTF8.GetString(buffer);
            Log.WriteLine("RESPOSTA\r\n" + xml);
            try
            {
                XmlDocument xmlRetorno = new XmlDocument();
                xmlRetorno.LoadXml(xml);
                // Numero, Cnpj and InscricaoMunicipal match by local name in any namespace, while
                // CodigoMunicipio and DataHoraCancelamento match by qualified name only. The first
                // matches fill the confirmation, and a missing one makes its indexer null and ends
                // in E99.
                System.Xml.XmlNodeList elemListNumero = xmlRetorno.GetElementsByTagName("Numero", "*");
                System.Xml.XmlNodeList elemListCnpj = xmlRetorno.GetElementsByTagName("Cnpj", "*");
                System.Xml.XmlNodeList elemListInscricaoMunicipal = xmlRetorno.GetElementsByTagName("InscricaoMunicipal", "*");
                System.Xml.XmlNodeList elemListCodigoMunicipio = xmlRetorno.GetElementsByTagName("CodigoMunicipio");
                System.Xml.XmlNodeList elemListDataCancelamento = xmlRetorno.GetElementsByTagName("DataHoraCancelamento");

                if (null != elemListNumero && elemListNumero.Count > 0)
                {
                    // The CPF/CNPJ is always written as a Cnpj element, and the reply's
                    // DataHoraCancelamento becomes the confirmation's DataHora; versao is fixed to
                    // 2.00.
                    resposta = @"<?xml version=""1.0"" ?><CancelarNfseResposta xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns=""http://www.abrasf.org.br/nfse.xsd""><RetCancelamento><NfseCancelamento versao=""2.00""><Confirmacao><Pedido><InfPedidoCancelamento><IdentificacaoNfse><Numero>" + elemListNumero[0].InnerText + @"</Numero><CpfCnpj><Cnpj>" + elemListCnpj[0].InnerText + @"</Cnpj></CpfCnpj><InscricaoMunicipal>" + elemListInscricaoMunicipal[0].InnerText + @"</InscricaoMunicipal><CodigoMunicipio>" + elemListCodigoMunicipio[0].InnerText + @"</CodigoMunicipio></IdentificacaoNfse></InfPedidoCancelamento></Pedido><DataHora>" + elemListDataCancelamento[0].InnerText + @"</DataHora></Confirmacao></NfseCancelamento></RetCancelamento></CancelarNfseResposta>";
                }
                else
                {
                    nfsetipos.CancelarNfseResposta retornoTrans = this.ConverteCancelarNfseResposta(retorno);
                    stream = new System.IO.MemoryStream(512000);
                    ser = new XmlSerializer(typeof(nfsetipos.CancelarNfseResposta));
                    ser.Serialize(stream, retornoTrans);
                    stream.Seek(0, SeekOrigin.Begin);
                    buffer = new byte[stream.Length];
                    stream.Read(buffer, 0, (int)stream.Length);
                    resposta = Encoding.UTF8.GetString(buffer);
                    Log.WriteLine("RESPOSTA convertida\r\n" + xml);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine("Nota com erro 2: catch: " + ex.Message);
                // Unlike the query methods, this catch puts the exception text into Correcao.
                resposta = "<CancelarNfseResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>Erro de exceção no plugin_issintegra</Mensagem><Correcao>" + ex.Message + "</Correcao></MensagemRetorno></ListaMensagemRetorno></CancelarNfseResposta>";
            }
		}

		/// <summary>
		/// Builds a GerarNfseEnvio from the first RPS of the lot only (ListaRps[0]); further RPS
		/// are not read. Lot-level data supplies the provider's CPF/CNPJ number and municipal
		/// registration, ComplementoLote supplies the service country code, and two configurator
		/// flags for the lot's CPF/CNPJ, enviaISS and enviaCNAE, can hide ValorIss and CodigoCnae
		/// when set to nao.
		/// </summary>
		private nfse_simpliss.GerarNfseEnvio ConverteGerarNfseEnvio(BeltaroEnviarLoteRpsEnvio orig)
		{
			nfse_simpliss.GerarNfseEnvio dest = new nfse_simpliss.GerarNfseEnvio();

			//RPS
			dest.Rps = new nfse_simpliss.tcDeclaracaoPrestacaoServico();

			//INFDPS
			dest.Rps.InfDeclaracaoPrestacaoServico = new nfse_simpliss.tcInfDeclaracaoPrestacaoServico();

            // The local aliases point into the new object graph, so every assignment through
            // destInfRps or destServico fills dest directly.
            dest.Rps.InfDeclaracaoPrestacaoServico.Rps = new nfse_simpliss.tcInfRps();
            nfse_simpliss.tcInfRps destInfRps = dest.Rps.InfDeclaracaoPrestacaoServico.Rps;
			nfsetipos.tcInfRps origInfRps = orig.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps;
            // Competencia is copied from the source declaration here, while the lot conversion
            // takes it from the RPS date.
            dest.Rps.InfDeclaracaoPrestacaoServico.Competencia = orig.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Competencia;
            dest.Rps.InfDeclaracaoPrestacaoServico.Servico = new nfse_simpliss.tcDadosServico();
            nfse_simpliss.tcDadosServico destServico = dest.Rps.InfDeclaracaoPrestacaoServico.Servico;
            nfsetipos.tcDadosServico origServico = orig.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico;

            destInfRps.Id = origInfRps.Id;
            destInfRps.IdentificacaoRps = new nfse_simpliss.tcIdentificacaoRps();

            // The RPS number is parsed to Int32 and written back, which drops surrounding spaces
            // and leading zeros: " 000123 " becomes "123". A non-numeric value throws
            // FormatException and one above 2147483647 throws OverflowException; this runs before
            // any try in BeltaroEnviarLoteRps, so the exception reaches its caller.
            var numero = Convert.ToInt32(origInfRps.IdentificacaoRps.Numero.Trim());

            destInfRps.IdentificacaoRps.Numero = numero.ToString();

            destInfRps.IdentificacaoRps.Serie = origInfRps.IdentificacaoRps.Serie;
            destInfRps.IdentificacaoRps.Tipo = origInfRps.IdentificacaoRps.Tipo;
            destInfRps.DataEmissao = origInfRps.DataEmissao;
            destInfRps.Status = origInfRps.Status;
            destInfRps.RpsSubstituido = null;
            // Rps.Id keeps the original Id while the declaration gets "I" plus that Id; the
            // signing step in BeltaroEnviarLoteRps locates InfDeclaracaoPrestacaoServico by this
            // Id attribute.
            dest.Rps.InfDeclaracaoPrestacaoServico.Id = "I" + origInfRps.Id;
            dest.Rps.InfDeclaracaoPrestacaoServico.RegimeEspecialTributacaoSpecified =
                orig.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.RegimeEspecialTributacaoSpecified;
            dest.Rps.InfDeclaracaoPrestacaoServico.RegimeEspecialTributacao =
                orig.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.RegimeEspecialTributacao;
            dest.Rps.InfDeclaracaoPrestacaoServico.OptanteSimplesNacional =
                orig.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.OptanteSimplesNacional;
            dest.Rps.InfDeclaracaoPrestacaoServico.IncentivoFiscal =
                orig.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.IncentivoFiscal;

            destServico.Valores = new nfse_simpliss.tcValoresDeclaracaoServico();
            nfse_simpliss.tcValoresDeclaracaoServico destValoresDeclaracaoServico = destServico.Valores;
            nfsetipos.tcValoresDeclaracaoServico origValoresDeclaracaoServico = origServico.Valores;
			// Each value is copied together with its Specified flag; XmlSerializer omits an
			// optional value element whose Specified flag is false, so the flags decide what
			// appears in the request.
			destValoresDeclaracaoServico.ValorServicos = origValoresDeclaracaoServico.ValorServicos;
            destValoresDeclaracaoServico.ValorDeducoesSpecified = origValoresDeclaracaoServico.ValorDeducoesSpecified;
            destValoresDeclaracaoServico.ValorDeducoes = origValoresDeclaracaoServico.ValorDeducoes;
            destValoresDeclaracaoServico.ValorPisSpecified = origValoresDeclaracaoServico.ValorPisSpecified;
            destValoresDeclaracaoServico.ValorPis = origValoresDeclaracaoServico.ValorPis;
            destValoresDeclaracaoServico.ValorCofinsSpecified = origValoresDeclaracaoServico.ValorCofinsSpecified;
            destValoresDeclaracaoServico.ValorCofins = origValoresDeclaracaoServico.ValorCofins;
            destValoresDeclaracaoServico.ValorInssSpecified = origValoresDeclaracaoServico.ValorInssSpecified;
            destValoresDeclaracaoServico.ValorInss = origValoresDeclaracaoServico.ValorInss;
            destValoresDeclaracaoServico.ValorIrSpecified = origValoresDeclaracaoServico.ValorIrSpecified;
            destValoresDeclaracaoServico.ValorIr = origValoresDeclaracaoServico.ValorIr;
            destValoresDeclaracaoServico.ValorCsllSpecified = origValoresDeclaracaoServico.ValorCsllSpecified;
            destValoresDeclaracaoServico.ValorCsll = origValoresDeclaracaoServico.ValorCsll;
            destValoresDeclaracaoServico.OutrasRetencoesSpecified = origValoresDeclaracaoServico.OutrasRetencoesSpecified;
            destValoresDeclaracaoServico.OutrasRetencoes = origValoresDeclaracaoServico.OutrasRetencoes;
            destValoresDeclaracaoServico.ValorIss = origValoresDeclaracaoServico.ValorIss;

            // Only the exact word nao, after Trim and ToLower, hides ValorIss by clearing its
            // Specified flag; the value is still copied, and any other configurator answer keeps
            // the caller's flag.
            bool espIss = Funcoes.FunGenericas.BuscaComplementosConfigurador(orig.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item, "enviaISS").Trim().ToLower().Equals("nao");
            if (espIss)
            {
                destValoresDeclaracaoServico.ValorIssSpecified = false;
            }
            else
            {
                destValoresDeclaracaoServico.ValorIssSpecified = origValoresDeclaracaoServico.ValorIssSpecified;
            }
            destValoresDeclaracaoServico.Aliquota = origValoresDeclaracaoServico.Aliquota;
            destValoresDeclaracaoServico.AliquotaSpecified = origValoresDeclaracaoServico.AliquotaSpecified;
            destValoresDeclaracaoServico.DescontoIncondicionadoSpecified = origValoresDeclaracaoServico.DescontoIncondicionadoSpecified;
            destValoresDeclaracaoServico.DescontoIncondicionado = origValoresDeclaracaoServico.DescontoIncondicionado;
            destValoresDeclaracaoServico.DescontoCondicionadoSpecified = origValoresDeclaracaoServico.DescontoCondicionadoSpecified;
            destValoresDeclaracaoServico.DescontoCondicionado = origValoresDeclaracaoServico.DescontoCondicionado;
            destServico.IssRetido = origServico.IssRetido;
            // When ISS is retained (IssRetido 1), ResponsavelRetencao is always sent and an unset
            // 0 is replaced by 1; with any other IssRetido value the field is omitted.
            if (destServico.IssRetido == 1)
            {
                destServico.ResponsavelRetencaoSpecified = true;
                destServico.ResponsavelRetencao = origServico.ResponsavelRetencao;
                if (destServico.ResponsavelRetencao == 0)
                {
                    destServico.ResponsavelRetencao = 1;
                }
            }
            else
            {
                destServico.ResponsavelRetencaoSpecified = false;
            }
            destServico.ItemListaServico = origServico.ItemListaServico;
            // Same rule as enviaISS: the answer nao clears CodigoCnaeSpecified, while the CNAE
            // value itself is still copied below.
            bool espCnae = Funcoes.FunGenericas.BuscaComplementosConfigurador(orig.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item, "enviaCNAE").Trim().ToLower().Equals("nao");
            if (espCnae)
            {
                destServico.CodigoCnaeSpecified = false;
            }
            else
            {
                destServico.CodigoCnaeSpecified = origServico.CodigoCnaeSpecified;
            }

            destServico.CodigoCnae = origServico.CodigoCnae;
            destServico.CodigoTributacaoMunicipio = origServico.CodigoTributacaoMunicipio;
            destServico.Discriminacao = origServico.Discriminacao;
            // The service municipality is always marked as specified, whatever the source flag
            // says.
            destServico.CodigoMunicipioSpecified = true;
            destServico.CodigoMunicipio = origServico.CodigoMunicipio;
			// CodigoPais comes from the provider's address in ComplementoLote and is replaced
			// further down by the first ComplementoServicos entry when ExigibilidadeISS is 4.
			destServico.CodigoPais = orig.ComplementoLote.DadosPrestador.Endereco.CodigoPais;
            destServico.ExigibilidadeISS = origServico.ExigibilidadeISS;
            destServico.MunicipioIncidenciaSpecified = false;
            // For ExigibilidadeISS 1, 6 or 7 the incidence municipality is sent and equals the
            // service municipality; for any other value it stays unspecified.
            if ((origServico.ExigibilidadeISS == 1 || origServico.ExigibilidadeISS == 6 || origServico.ExigibilidadeISS == 7))
            {
                destServico.MunicipioIncidenciaSpecified = true;
                destServico.MunicipioIncidencia = origServico.CodigoMunicipio;
            }

            destServico.NumeroProcesso = origServico.NumeroProcesso;

			dest.Rps.InfDeclaracaoPrestacaoServico.Prestador = new nfse_simpliss.tcIdentificacaoPrestador();
			dest.Rps.InfDeclaracaoPrestacaoServico.Prestador.CpfCnpj = new nfse_simpliss.tcCpfCnpj();
			// The CPF/CNPJ kind comes from the RPS-level Prestador but the number from LoteRps;
			// any kind other than Cnpj maps to Cpf.
			dest.Rps.InfDeclaracaoPrestacaoServico.Prestador.CpfCnpj.ItemElementName = (orig.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Prestador.CpfCnpj.ItemElementName == nfsetipos.ItemChoiceType.Cnpj ? nfse_simpliss.ItemChoiceType.Cnpj : nfse_simpliss.ItemChoiceType.Cpf);
            dest.Rps.InfDeclaracaoPrestacaoServico.Prestador.CpfCnpj.Item = orig.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item;
            dest.Rps.InfDeclaracaoPrestacaoServico.Prestador.InscricaoMunicipal = orig.EnviarLoteRpsEnvio.LoteRps.InscricaoMunicipal;

			dest.Rps.InfDeclaracaoPrestacaoServico.Tomador = new nfse_simpliss.tcDadosTomador();
			nfse_simpliss.tcDadosTomador destTomador = dest.Rps.InfDeclaracaoPrestacaoServico.Tomador;
			nfsetipos.tcDadosTomador origTomador = orig.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Tomador;

			// The taker's identification, address and contact are each copied only when present in
			// the source.
			if (origTomador.IdentificacaoTomador != null)
			{
				destTomador.IdentificacaoTomador = new nfse_simpliss.tcIdentificacaoTomador();
				if (origTomador.IdentificacaoTomador.CpfCnpj != null)
				{
					destTomador.IdentificacaoTomador.CpfCnpj = new nfse_simpliss.tcCpfCnpj();
                    destTomador.IdentificacaoTomador.CpfCnpj.ItemElementName = (origTomador.IdentificacaoTomador.CpfCnpj.ItemElementName == nfsetipos.ItemChoiceType.Cnpj ? nfse_simpliss.ItemChoiceType.Cnpj : nfse_simpliss.ItemChoiceType.Cpf);
                    destTomador.IdentificacaoTomador.CpfCnpj.Item = origTomador.IdentificacaoTomador.CpfCnpj.Item;
				}
				destTomador.IdentificacaoTomador.InscricaoMunicipal = origTomador.IdentificacaoTomador.InscricaoMunicipal;
			}
			destTomador.RazaoSocial = origTomador.RazaoSocial;

            // CodigoPais is overwritten only when ExigibilidadeISS is 4 and the first
            // ComplementoServicos entry has a non-null country code; Int32.Parse throws on a
            // non-numeric code.
            if (origServico.ExigibilidadeISS == 4)
            {
                if (orig.ComplementoServicos[0].Servico.CodigoPais != null)
                {
					dest.Rps.InfDeclaracaoPrestacaoServico.Servico.CodigoPais = Int32.Parse(orig.ComplementoServicos[0].Servico.CodigoPais);
                }
            }

			if (origTomador.Endereco != null)
			{
				destTomador.Endereco = new nfse_simpliss.tcEndereco();
				destTomador.Endereco.Endereco = origTomador.Endereco.Endereco;
				destTomador.Endereco.Numero = origTomador.Endereco.Numero;
				destTomador.Endereco.Complemento = origTomador.Endereco.Complemento;
				destTomador.Endereco.Bairro = origTomador.Endereco.Bairro;
				destTomador.Endereco.CodigoMunicipioSpecified = origTomador.Endereco.CodigoMunicipioSpecified;
				destTomador.Endereco.CodigoMunicipio = origTomador.Endereco.CodigoMunicipio;
				destTomador.Endereco.Uf = origTomador.Endereco.Uf;
				destTomador.Endereco.CodigoPais = origTomador.Endereco.CodigoPais;
				destTomador.Endereco.Cep = origTomador.Endereco.Cep;
			}

			if (origTomador.Contato != null)
			{
				destTomador.Contato = new nfse_simpliss.tcContato();
				destTomador.Contato.Telefone = origTomador.Contato.Telefone;
				destTomador.Contato.Email = origTomador.Contato.Email;
			}
			dest.Rps.InfDeclaracaoPrestacaoServico.Intermediario = null;
			return dest;
		}

        private nfse_simpliss.EnviarLoteRpsEnvio ConverteEnviarLoteRpsEnvio(nfsetipos.EnviarLoteRpsEnvio orig, BeltaroEnviarLoteRpsEnvio envio)
        {
            nfse_simpliss.EnviarLoteRpsEnvio dest = new nfse_simpliss.EnviarLoteRpsEnvio();
            dest.LoteRps = new nfse_simpliss.tcLoteRps();
            dest.LoteRps.Id = "LT" + orig.LoteRps.Id;

            dest.LoteRps.versao = VERSAO_ABRASF;
            dest.LoteRps.NumeroLote = orig.LoteRps.NumeroLote;
            dest.LoteRps.CpfCnpj = new nfse_simpliss.tcCpfCnpj();
            dest.LoteRps.CpfCnpj.ItemElementName = (orig.LoteRps.CpfCnpj.ItemElementName == nfsetipos.ItemChoiceType.Cnpj ? nfse_simpliss.ItemChoiceType.Cnpj : nfse_simpliss.ItemChoiceType.Cpf);
            dest.LoteRps.CpfCnpj.Item = orig.LoteRps.CpfCnpj.Item;
            dest.LoteRps.InscricaoMunicipal = orig.LoteRps.InscricaoMunicipal;
            dest.LoteRps.QuantidadeRps = orig.LoteRps.QuantidadeRps;
            dest.LoteRps.ListaRps = new nfse_simpliss.tcDeclaracaoPrestacaoServico[dest.LoteRps.QuantidadeRps];
            for (int i = 0; i < dest.LoteRps.QuantidadeRps; i++)
            {
                dest.LoteRps.ListaRps[i] = new nfse_simpliss.tcDeclaracaoPrestacaoServico();
                dest.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico = new nfse_simpliss.tcInfDeclaracaoPrestacaoServico();
                nfse_simpliss.tcInfDeclaracaoPrestacaoServico destInfDPS = dest.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico;
                dest.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico.Rps = new nfse_simpliss.tcInfRps();
                nfse_simpliss.tcInfRps destInfRps = dest.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico.Rps;
                nfsetipos.tcInfRps origInfRps = orig.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico.Rps;
                nfsetipos.tcInfDeclaracaoPrestacaoServico origInfDPS = orig.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico;
                dest.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico.Id = "I" + origInfRps.Id;
                destInfDPS.Servico = new nfse_simpliss.tcDadosServico();
                nfse_simpliss.tcDadosServico destServico = destInfDPS.Servico;
                nfsetipos.tcDadosServico origServico = origInfDPS.Servico;
                destInfRps.Id = "R" + origInfRps.Id;
                destInfRps.IdentificacaoRps = new nfse_simpliss.tcIdentificacaoRps();
                destInfRps.IdentificacaoRps.Numero = origInfRps.IdentificacaoRps.Numero;
                destInfRps.IdentificacaoRps.Serie = origInfRps.IdentificacaoRps.Serie;
                destInfRps.IdentificacaoRps.Tipo = origInfRps.IdentificacaoRps.Tipo;
                destInfRps.DataEmissao = origInfRps.DataEmissao;
				// Competencia is set from the RPS emission date, not from the source declaration's
				// Competencia.
				destInfDPS.Competencia = origInfRps.DataEmissao;

				// codMunEmitente, the provider's municipality from ComplementoLote, decides below
				// whether the taker's municipal registration is sent.
				Int32 codMunEmitente = envio.ComplementoLote.DadosPrestador.Endereco.CodigoMunicipio;
				Int32 codMunServico = origInfDPS.Servico.CodigoMunicipio;
				
				destInfDPS.RegimeEspecialTributacaoSpecified = origInfDPS.RegimeEspecialTributacaoSpecified;
				destInfDPS.RegimeEspecialTributacao = origInfDPS.RegimeEspecialTributacao;
				destInfDPS.OptanteSimplesNacional = origInfDPS.OptanteSimplesNacional;
				destInfDPS.IncentivoFiscal = origInfDPS.IncentivoFiscal;
                destInfRps.Status = origInfRps.Status;

                // A replaced RPS is copied only when the source names one; otherwise
                // RpsSubstituido stays null and is left out of the request.
                if (origInfRps.RpsSubstituido != null)
                {
					destInfRps.RpsSubstituido = new nfse_simpliss.tcIdentificacaoRps();
					destInfRps.RpsSubstituido.Numero = origInfRps.RpsSubstituido.Numero;
                    destInfRps.RpsSubstituido.Serie = origInfRps.RpsSubstituido.Serie;
                    destInfRps.RpsSubstituido.Tipo = origInfRps.RpsSubstituido.Tipo;

				}
                destServico.Valores = new nfse_simpliss.tcValoresDeclaracaoServico();
                nfse_simpliss.tcValoresDeclaracaoServico destValoresDeclaracaoServico = destServico.Valores;
                nfsetipos.tcValoresDeclaracaoServico origValoresDeclaracaoServico = origServico.Valores;
                destValoresDeclaracaoServico.ValorServicos = origValoresDeclaracaoServico.ValorServicos;
                destValoresDeclaracaoServico.ValorDeducoes = origValoresDeclaracaoServico.ValorDeducoes;
                destValoresDeclaracaoServico.ValorDeducoesSpecified = origValoresDeclaracaoServico.ValorDeducoesSpecified;
                destValoresDeclaracaoServico.ValorPis = origValoresDeclaracaoServico.ValorPis;
                destValoresDeclaracaoServico.ValorPisSpecified = origValoresDeclaracaoServico.ValorPisSpecified;
                destValoresDeclaracaoServico.ValorCofins = origValoresDeclaracaoServico.ValorCofins;
                destValoresDeclaracaoServico.ValorCofinsSpecified = origValoresDeclaracaoServico.ValorCofinsSpecified;
                destValoresDeclaracaoServico.ValorInss = origValoresDeclaracaoServico.ValorInss;
                destValoresDeclaracaoServico.ValorInssSpecified = origValoresDeclaracaoServico.ValorInssSpecified;
                destValoresDeclaracaoServico.ValorIr = origValoresDeclaracaoServico.ValorIr;
                destValoresDeclaracaoServico.ValorIrSpecified = origValoresDeclaracaoServico.ValorIrSpecified;
                destValoresDeclaracaoServico.ValorCsll = origValoresDeclaracaoServico.ValorCsll;
                destValoresDeclaracaoServico.ValorCsllSpecified = origValoresDeclaracaoServico.ValorCsllSpecified;
                destServico.IssRetido = origServico.IssRetido;
                // Same retention rule as the GerarNfse conversion: retained ISS always sends
                // ResponsavelRetencao, with 0 turned into 1.
                if (destServico.IssRetido == 1)
                {
					destServico.ResponsavelRetencaoSpecified = true;
					destServico.ResponsavelRetencao = origServico.ResponsavelRetencao;
					if (destServico.ResponsavelRetencao == 0)
                    {
						destServico.ResponsavelRetencao = 1;
					}
				}
				else
				{
                    destServico.ResponsavelRetencaoSpecified = false;
                }
                // The last assignment wins: ValorIssSpecified ends false for every RPS, so
                // ValorIss is copied but not marked for serialization in lot mode, whatever the
                // caller set; the enviaISS flag is not read in this method.
                destValoresDeclaracaoServico.ValorIssSpecified = origValoresDeclaracaoServico.ValorIssSpecified;
                destValoresDeclaracaoServico.ValorIss = origValoresDeclaracaoServico.ValorIss;
                destValoresDeclaracaoServico.ValorIssSpecified = false;
                destValoresDeclaracaoServico.OutrasRetencoes = origValoresDeclaracaoServico.OutrasRetencoes;
                destValoresDeclaracaoServico.OutrasRetencoesSpecified = origValoresDeclaracaoServico.OutrasRetencoesSpecified;
                destValoresDeclaracaoServico.AliquotaSpecified = origValoresDeclaracaoServico.AliquotaSpecified;
                destValoresDeclaracaoServico.Aliquota = origValoresDeclaracaoServico.Aliquota;
                destValoresDeclaracaoServico.DescontoCondicionado = origValoresDeclaracaoServico.DescontoCondicionado;
                destValoresDeclaracaoServico.DescontoCondicionadoSpecified = origValoresDeclaracaoServico.DescontoCondicionadoSpecified;
                destValoresDeclaracaoServico.DescontoIncondicionado = origValoresDeclaracaoServico.DescontoIncondicionado;
                destValoresDeclaracaoServico.DescontoIncondicionadoSpecified = origValoresDeclaracaoServico.DescontoIncondicionadoSpecified;
                destServico.ItemListaServico = origServico.ItemListaServico;
                destServico.CodigoCnaeSpecified = origServico.CodigoCnaeSpecified;
                destServico.CodigoCnae = origServico.CodigoCnae;
                destServico.CodigoTributacaoMunicipio = origServico.CodigoTributacaoMunicipio;
                destServico.Discriminacao = origServico.Discriminacao;
                destServico.CodigoMunicipioSpecified = true;
                destServico.CodigoMunicipio = origServico.CodigoMunicipio;
                destServico.ExigibilidadeISS = origServico.ExigibilidadeISS;
                // MunicipioIncidenciaSpecified is set only for ExigibilidadeISS 1, 6 or 7;
                // otherwise it keeps the default of the new object.
                if ((origServico.ExigibilidadeISS == 1 || origServico.ExigibilidadeISS == 6 || origServico.ExigibilidadeISS == 7))
                {
                    destServico.MunicipioIncidenciaSpecified = true;
                    destServico.MunicipioIncidencia = origServico.CodigoMunicipio;
                }
                // For every RPS both the CPF/CNPJ kind and number come from LoteRps, while the
                // GerarNfse conversion takes the kind from the RPS.
                destInfDPS.Prestador = new nfse_simpliss.tcIdentificacaoPrestador();
                destInfDPS.Prestador.CpfCnpj = new nfse_simpliss.tcCpfCnpj();
                destInfDPS.Prestador.CpfCnpj.ItemElementName = (orig.LoteRps.CpfCnpj.ItemElementName == nfsetipos.ItemChoiceType.Cnpj ? nfse_simpliss.ItemChoiceType.Cnpj : nfse_simpliss.ItemChoiceType.Cpf);
                destInfDPS.Prestador.CpfCnpj.Item = orig.LoteRps.CpfCnpj.Item;
                destInfDPS.Prestador.InscricaoMunicipal = orig.LoteRps.InscricaoMunicipal;

                // A declaration without Tomador is sent without taker data.
                if (origInfDPS.Tomador != null)
                {
                    destInfDPS.Tomador = new nfse_simpliss.tcDadosTomador();
                    nfse_simpliss.tcDadosTomador destTomador = destInfDPS.Tomador;
                    nfsetipos.tcDadosTomador origTomador = origInfDPS.Tomador;
                    if (origTomador.IdentificacaoTomador != null)
                    {
                        destTomador.IdentificacaoTomador = new nfse_simpliss.tcIdentificacaoTomador();
                        if (origTomador.IdentificacaoTomador.CpfCnpj != null)
                        {
                            destTomador.IdentificacaoTomador.CpfCnpj = new nfse_simpliss.tcCpfCnpj();
                            destTomador.IdentificacaoTomador.CpfCnpj.ItemElementName = (origTomador.IdentificacaoTomador.CpfCnpj.ItemElementName == nfsetipos.ItemChoiceType.Cnpj ? nfse_simpliss.ItemChoiceType.Cnpj : nfse_simpliss.ItemChoiceType.Cpf);
                            destTomador.IdentificacaoTomador.CpfCnpj.Item = origTomador.IdentificacaoTomador.CpfCnpj.Item;
                        }
                        // The taker's municipal registration is sent only when the taker has an
                        // address and its municipality equals the provider's; a taker from another
                        // municipality is identified by CPF/CNPJ alone.
                        if (origTomador.Endereco != null && codMunEmitente == origTomador.Endereco.CodigoMunicipio)
                        {
                            destTomador.IdentificacaoTomador.InscricaoMunicipal = origTomador.IdentificacaoTomador.InscricaoMunicipal;
                        }
                    }
                    destTomador.RazaoSocial = origTomador.RazaoSocial;

                    if (origTomador.Endereco != null)
                    {
                        // A UF of EX, in any case, marks a foreign taker: the municipality is set
                        // to the fixed code 99999, the country comes from the source, and Bairro
                        // is not copied. For any other UF the source municipality is kept and the
                        // country is fixed to 1058.
                        if (origTomador.Endereco.Uf.ToUpper().Equals("EX"))
                        {

                            nfse_simpliss.tcEndereco enderecoTomador = new nfse_simpliss.tcEndereco();

                            enderecoTomador.Endereco = origTomador.Endereco.Endereco;
                            enderecoTomador.Numero = origTomador.Endereco.Numero;
                            enderecoTomador.Complemento = origTomador.Endereco.Complemento;

                            enderecoTomador.CodigoMunicipioSpecified = true;
                            enderecoTomador.CodigoMunicipio = 99999;

                            enderecoTomador.CodigoPaisSpecified = true;
                            enderecoTomador.CodigoPais = origTomador.Endereco.CodigoPais;

                            enderecoTomador.Uf = origTomador.Endereco.Uf;
                            enderecoTomador.Cep = origTomador.Endereco.Cep;

                            destTomador.Endereco = enderecoTomador;
                        }
                        else
                        {
                            nfse_simpliss.tcEndereco enderecoTomador = new nfse_simpliss.tcEndereco();

                            enderecoTomador.Endereco = origTomador.Endereco.Endereco;
                            enderecoTomador.Numero = origTomador.Endereco.Numero;
                            enderecoTomador.Complemento = origTomador.Endereco.Complemento;
                            enderecoTomador.Bairro = origTomador.Endereco.Bairro;

                            enderecoTomador.CodigoMunicipioSpecified = true;
                            enderecoTomador.CodigoMunicipio = origTomador.Endereco.CodigoMunicipio;

                            enderecoTomador.CodigoPaisSpecified = true;
                            enderecoTomador.CodigoPais = 1058;

                            enderecoTomador.Uf = origTomador.Endereco.Uf;
                            enderecoTomador.Cep = origTomador.Endereco.Cep;

                            destTomador.Endereco = enderecoTomador;
                        }
                    }

                    if (origTomador.Contato != null)
                    {
                        destTomador.Contato = new nfse_simpliss.tcContato();
                        destTomador.Contato.Telefone = origTomador.Contato.Telefone;
                        destTomador.Contato.Email = origTomador.Contato.Email;
                    }
                }

                // No intermediary is ever sent, whatever the source holds.
                destInfDPS.Intermediario = null;

            }

            return dest;
        }

		/// <summary>
		/// Maps the reply's parallel arrays Items and ItemsElementName position by position:
		/// NumeroLote, DataRecebimento and Protocolo are copied as they are, and a
		/// ListaMensagemRetorno is rebuilt through ConverteListaMensagemRetorno. Any other element
		/// kind leaves its slot null and its name at the enum's default value.
		/// </summary>
		private nfsetipos.EnviarLoteRpsResposta ConverteEnviarLoteRpsResposta(nfse_simpliss.EnviarLoteRpsResposta orig)
		{
			nfsetipos.EnviarLoteRpsResposta dest = new nfsetipos.EnviarLoteRpsResposta();
			// Both destination arrays are sized from orig.Items, so orig.ItemsElementName has to
			// be at least as long.
			dest.Items = new object[orig.Items.Length];
			dest.ItemsElementName = new nfsetipos.ItemsChoiceType3[orig.Items.Length];
            for (int i = 0; i < orig.Items.Length; i++)
            {
                if (orig.ItemsElementName[i] == nfse_simpliss.ItemsChoiceType3.NumeroLote)
                {
                    dest.ItemsElementName[i] = nfsetipos.ItemsChoiceType3.NumeroLote;
                    dest.Items[i] = orig.Items[i];
                }
                else
                if (orig.ItemsElementName[i] == nfse_simpliss.ItemsChoiceType3.DataRecebimento)
                {
                    dest.ItemsElementName[i] = nfsetipos.ItemsChoiceType3.DataRecebimento;
                    dest.Items[i] = orig.Items[i];
                }
                else
                if (orig.ItemsElementName[i] == nfse_simpliss.ItemsChoiceType3.Protocolo)
                {
                    dest.ItemsElementName[i] = nfsetipos.ItemsChoiceType3.Protocolo;
                    dest.Items[i] = orig.Items[i];
                }
                else
                if (orig.ItemsElementName[i] == nfse_simpliss.ItemsChoiceType3.ListaMensagemRetorno)
                {
                    dest.ItemsElementName[i] = nfsetipos.ItemsChoiceType3.ListaMensagemRetorno;
                    dest.Items[i] = new nfsetipos.ListaMensagemRetorno();
                    ConverteListaMensagemRetorno((nfse_simpliss.EnviarLoteRpsRespostaListaMensagemRetorno)orig.Items[i], (nfsetipos.ListaMensagemRetorno)dest.Items[i]);
                }
            }
			return dest;
		}


        /// <summary>
        /// Copies the provider identity and Protocolo into the request; a CPF/CNPJ kind of Cnpj
        /// stays Cnpj and anything else becomes Cpf.
        /// </summary>
        public nfse_simpliss.ConsultarLoteRpsEnvio ConverteConsultarLoteRpsEnvio(nfsetipos.ConsultarLoteRpsEnvio orig)
        {
            nfse_simpliss.ConsultarLoteRpsEnvio dest = new nfse_simpliss.ConsultarLoteRpsEnvio();

            dest.Prestador = new nfse_simpliss.tcIdentificacaoPrestador();
            dest.Prestador.CpfCnpj = new nfse_simpliss.tcCpfCnpj();
            dest.Prestador.CpfCnpj.ItemElementName = (orig.Prestador.CpfCnpj.ItemElementName == nfsetipos.ItemChoiceType.Cnpj ? nfse_simpliss.ItemChoiceType.Cnpj : nfse_simpliss.ItemChoiceType.Cpf);
            dest.Prestador.CpfCnpj.Item = orig.Prestador.CpfCnpj.Item;
            dest.Prestador.InscricaoMunicipal = orig.Prestador.InscricaoMunicipal;
            dest.Protocolo = orig.Protocolo;
            return dest;
        }


        /// <summary>
        /// Converts the typed lot-query reply. A message list keeps the server's Situacao and
        /// copies the messages; a note list is reported with Situacao 4 and only its first
        /// CompNfse, stamped versao 2.00 and mapped through ConverteNfse. orig.Item is read through
        /// GetType before either check, so a null Item throws.
        /// </summary>
        public nfsetipos.ConsultarLoteRpsResposta ConverteConsultarLoteRpsResposta(nfse_simpliss.ConsultarLoteRpsResposta orig)
        {
            nfsetipos.ConsultarLoteRpsResposta dest = new nfsetipos.ConsultarLoteRpsResposta();

            Log.WriteLine(orig.Item.GetType().Name);
            if (orig.Item.GetType() == typeof(nfse_simpliss.ConsultarLoteRpsRespostaListaMensagemRetorno))
            {
                dest.Situacao = orig.Situacao;
                dest.Item = new nfsetipos.ListaMensagemRetorno();
                ConverteListaMensagemRetorno((nfse_simpliss.ConsultarLoteRpsRespostaListaMensagemRetorno)orig.Item, (nfsetipos.ListaMensagemRetorno)dest.Item);
                if (orig.Item == null)
                {
                    dest.Situacao = 3;
                }
            }

            if (orig.Item.GetType() == typeof(nfse_simpliss.ConsultarLoteRpsRespostaListaNfse))
            {
                dest.Situacao = 4;
                dest.Item = new nfsetipos.ConsultarLoteRpsRespostaListaNfse();
                nfsetipos.tcCompNfse[] tcCompNfse = new nfsetipos.tcCompNfse[1];
                tcCompNfse[0] = new nfsetipos.tcCompNfse();
                nfse_simpliss.ConsultarLoteRpsRespostaListaNfse origListaNfse = (nfse_simpliss.ConsultarLoteRpsRespostaListaNfse)orig.Item;
                tcCompNfse[0].Nfse = new nfsetipos.tcNfse();
                tcCompNfse[0].Nfse.versao = "2.00";
                tcCompNfse[0].Nfse.InfNfse = new nfsetipos.tcInfNfse();
                // Only CompNfse[0] of the server list is converted; the destination array always
                // has exactly one entry.
                nfse_simpliss.tcInfNfse origInfNfse = origListaNfse.CompNfse[0].Nfse.InfNfse;
                nfsetipos.tcInfNfse destInfNfse = tcCompNfse[0].Nfse.InfNfse;
                ConverteNfse(origInfNfse, destInfNfse);
                ((nfsetipos.ConsultarLoteRpsRespostaListaNfse)dest.Item).CompNfse = tcCompNfse;
            }

            return dest;
        }

        /// <summary>
        /// Copies the provider identity and the RPS number, series and type unchanged into the
        /// proxy request.
        /// </summary>
        public nfse_simpliss.ConsultarNfseRpsEnvio ConverteConsultarNfseRpsEnvio(nfsetipos.ConsultarNfseRpsEnvio orig)
        {
            nfse_simpliss.ConsultarNfseRpsEnvio dest = new nfse_simpliss.ConsultarNfseRpsEnvio();
            dest.Prestador = new nfse_simpliss.tcIdentificacaoPrestador();
            dest.Prestador.CpfCnpj = new nfse_simpliss.tcCpfCnpj();

            dest.Prestador.CpfCnpj.ItemElementName = (orig.Prestador.CpfCnpj.ItemElementName == nfsetipos.ItemChoiceType.Cnpj ? nfse_simpliss.ItemChoiceType.Cnpj : nfse_simpliss.ItemChoiceType.Cpf);
            dest.Prestador.CpfCnpj.Item = orig.Prestador.CpfCnpj.Item;
            dest.Prestador.InscricaoMunicipal = orig.Prestador.InscricaoMunicipal;
            dest.IdentificacaoRps = new nfse_simpliss.tcIdentificacaoRps();
            dest.IdentificacaoRps.Numero = orig.IdentificacaoRps.Numero;
            dest.IdentificacaoRps.Serie = orig.IdentificacaoRps.Serie;
            dest.IdentificacaoRps.Tipo = orig.IdentificacaoRps.Tipo;
            return dest;
        }

        /// <summary>
        /// Same pattern as the lot-query conversion, but without Situacao: a message list is
        /// copied, and a single tcCompNfse becomes one CompNfse with versao 2.00. Any other Item
        /// type leaves dest.Item unset.
        /// </summary>
        public nfsetipos.ConsultarNfseRpsResposta ConverteConsultarNfseRpsResposta(nfse_simpliss.ConsultarNfseRpsResposta orig)
        {
            nfsetipos.ConsultarNfseRpsResposta dest = new nfsetipos.ConsultarNfseRpsResposta();
            if (orig.Item.GetType() == typeof(nfse_simpliss.ConsultarNfseRpsRespostaListaMensagemRetorno))
            {
                dest.Item = new nfsetipos.ListaMensagemRetorno();
                ConverteListaMensagemRetorno((nfse_simpliss.ConsultarNfseRpsRespostaListaMensagemRetorno)orig.Item, (nfsetipos.ListaMensagemRetorno)dest.Item);
            }

            if (orig.Item.GetType() == typeof(nfse_simpliss.tcCompNfse))
            {
                nfsetipos.tcCompNfse tcCompNfse = new nfsetipos.tcCompNfse();
                tcCompNfse.Nfse = new nfsetipos.tcNfse();
                tcCompNfse.Nfse.versao = "2.00";
                tcCompNfse.Nfse.InfNfse = new nfsetipos.tcInfNfse();
                nfse_simpliss.tcInfNfse origInfNfse = ((nfse_simpliss.tcCompNfse)orig.Item).Nfse.InfNfse;
                nfsetipos.tcInfNfse destInfNfse = tcCompNfse.Nfse.InfNfse;
                ConverteNfse(origInfNfse, destInfNfse);
                dest.Item = tcCompNfse;
            }
            return dest;
        }

        /// <summary>
        /// Copies the provider identity, the range and the page into the proxy request, shortening
        /// the range numbers under the rule tested below.
        /// </summary>
        public nfse_simpliss.ConsultarNfseFaixaEnvio ConverteConsultarNfseEnvio(nfsetipos.ConsultarNfseFaixaEnvio orig)
        {
            nfse_simpliss.ConsultarNfseFaixaEnvio dest = new nfse_simpliss.ConsultarNfseFaixaEnvio();
            dest.Prestador = new nfse_simpliss.tcIdentificacaoPrestador();
            dest.Prestador.CpfCnpj = new nfse_simpliss.tcCpfCnpj();
            dest.Prestador.CpfCnpj.ItemElementName = (orig.Prestador.CpfCnpj.ItemElementName == nfsetipos.ItemChoiceType.Cnpj ? nfse_simpliss.ItemChoiceType.Cnpj : nfse_simpliss.ItemChoiceType.Cpf);
            dest.Prestador.CpfCnpj.Item = orig.Prestador.CpfCnpj.Item;
            dest.Prestador.InscricaoMunicipal = orig.Prestador.InscricaoMunicipal;
            dest.Faixa = new nfse_simpliss.ConsultarNfseFaixaEnvioFaixa();

		    string numeroInicio = orig.Faixa.NumeroNfseInicial;
		    string numeroFim= orig.Faixa.NumeroNfseFinal;

            // The numbers are shortened only when both are longer than 11 characters after
            // trimming: the first four characters of the untrimmed string are dropped and the rest
            // is parsed as Int64 and written back, which removes leading zeros. Example:
            // "999900000123" (12 characters) becomes "00000123" and then "123". If either number
            // has 11 characters or fewer, both pass through untouched; non-digit text throws
            // FormatException.
            if(!(numeroInicio.Trim().Length <= 11 || numeroFim.Trim().Length <= 11))
            {
                numeroInicio = Int64.Parse(numeroInicio.Substring(4)).ToString();
                numeroFim = Int64.Parse(numeroFim.Substring(4)).ToString();
            }

            dest.Faixa.NumeroNfseInicial = numeroInicio;
            dest.Faixa.NumeroNfseFinal = numeroFim;
            // The page is copied as given; BeltaroConsultarLoteRps passes null here.
            dest.Pagina = orig.Pagina;

            return dest;
        }

        /// <summary>
        /// Converts a range-query reply. A null Item yields a single E99 message with the text
        /// Erro. For a non-null Item only the two runtime types tested below are handled, and any
        /// other type leaves dest.Item unset.
        /// </summary>
        public nfsetipos.ConsultarNfseFaixaResposta ConverteConsultarNfseResposta(nfse_simpliss.ConsultarNfseFaixaResposta orig)
        {
            nfsetipos.ConsultarNfseFaixaResposta dest = new nfsetipos.ConsultarNfseFaixaResposta();
			if (orig.Item != null)
			{
				if (orig.Item.GetType() == typeof(nfse_simpliss.ConsultarNfseRpsRespostaListaMensagemRetorno))
				{
					dest.Item = new nfsetipos.ListaMensagemRetorno();
					ConverteListaMensagemRetorno((nfse_simpliss.ConsultarNfseRpsRespostaListaMensagemRetorno)orig.Item, (nfsetipos.ListaMensagemRetorno)dest.Item);
				}

				if (orig.Item.GetType() == typeof(nfse_simpliss.ConsultarNfseRpsResposta))
				{
					dest.Item = new nfsetipos.ConsultarNfseFaixaRespostaListaNfse();
					nfsetipos.tcCompNfse[] tcCompNfse = new nfsetipos.tcCompNfse[1];
					tcCompNfse[0] = new nfsetipos.tcCompNfse();
					nfse_simpliss.ConsultarNfseRpsResposta origNfse = (nfse_simpliss.ConsultarNfseRpsResposta)orig.Item;
					tcCompNfse[0].Nfse = new nfsetipos.tcNfse();
					tcCompNfse[0].Nfse.versao = "2.00";
					tcCompNfse[0].Nfse.InfNfse = new nfsetipos.tcInfNfse();
					// The inner Item is cast to tcCompNfse, and only that one note is placed in a
					// one-entry CompNfse array with versao 2.00.
					nfse_simpliss.tcInfNfse origInfNfse = ((nfse_simpliss.tcCompNfse)origNfse.Item).Nfse.InfNfse;
					nfsetipos.tcInfNfse destInfNfse = tcCompNfse[0].Nfse.InfNfse;
					ConverteNfse(origInfNfse, destInfNfse);
					((nfsetipos.ConsultarNfseFaixaRespostaListaNfse)dest.Item).CompNfse = tcCompNfse;
				}
			}
            else
            {
				dest.Item = new nfsetipos.ListaMensagemRetorno();
				((nfsetipos.ListaMensagemRetorno)dest.Item).MensagemRetorno = new nfsetipos.tcMensagemRetorno[1];
				((nfsetipos.ListaMensagemRetorno)dest.Item).MensagemRetorno[0] = new nfsetipos.tcMensagemRetorno();
                ((nfsetipos.ListaMensagemRetorno)dest.Item).MensagemRetorno[0].Codigo = "E99";
                ((nfsetipos.ListaMensagemRetorno)dest.Item).MensagemRetorno[0].Mensagem = "Erro";
           }
            return dest;
        }


        /// <summary>
        /// Builds the cancellation request. The note number loses its first four characters, so
        /// "1111000045" becomes "000045", with leading zeros kept, unlike the range query; a number
        /// shorter than four characters throws ArgumentOutOfRangeException. The Id is copied
        /// unchanged for the signing step and CodigoCancelamento is sent as its string form.
        /// </summary>
        public nfse_simpliss.CancelarNfseEnvio ConverteCancelarNfseEnvio(nfsetipos.CancelarNfseEnvio orig)
        {
            nfse_simpliss.CancelarNfseEnvio dest = new nfse_simpliss.CancelarNfseEnvio();
            dest.Pedido = new nfse_simpliss.tcPedidoCancelamento();
            dest.Pedido.InfPedidoCancelamento = new nfse_simpliss.tcInfPedidoCancelamento();
            dest.Pedido.InfPedidoCancelamento.Id = orig.Pedido.InfPedidoCancelamento.Id;
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse = new nfse_simpliss.tcIdentificacaoNfse();
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj = new nfse_simpliss.tcCpfCnpj();
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item = orig.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item;
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.InscricaoMunicipal = orig.Pedido.InfPedidoCancelamento.IdentificacaoNfse.InscricaoMunicipal;
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero = orig.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero.Substring(4); //Os 4 primeiros digitos são o ano
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CodigoMunicipio = orig.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CodigoMunicipio;
            dest.Pedido.InfPedidoCancelamento.CodigoCancelamento = orig.Pedido.InfPedidoCancelamento.CodigoCancelamento.ToString();
            return dest;
        }

        /// <summary>
        /// Converts the cancellation reply: a message list is copied, and a confirmation becomes a
        /// RetCancelamento with one NfseCancelamento of versao 2.00.
        /// </summary>
        public nfsetipos.CancelarNfseResposta ConverteCancelarNfseResposta(nfse_simpliss.CancelarNfseResposta orig)
        {
            nfsetipos.CancelarNfseResposta dest = new nfsetipos.CancelarNfseResposta();
            if (orig.Item.GetType() == typeof(nfse_simpliss.CancelarNfseRespostaListaMensagemRetorno))
            {
                dest.Item = new nfsetipos.ListaMensagemRetorno();
                ConverteListaMensagemRetorno((nfse_simpliss.CancelarNfseRespostaListaMensagemRetorno)orig.Item, (nfsetipos.ListaMensagemRetorno)dest.Item);
            }

            if (orig.Item.GetType() == typeof(nfse_simpliss.tcCancelamentoNfse))
            {
                nfsetipos.RetCancelamento destRetCancelamento = new nfsetipos.RetCancelamento();
                destRetCancelamento.NfseCancelamento = new nfsetipos.tcCancelamentoNfse[1];
                destRetCancelamento.NfseCancelamento[0] = new nfsetipos.tcCancelamentoNfse();
                destRetCancelamento.NfseCancelamento[0].versao = "2.00";
                nfsetipos.tcConfirmacaoCancelamento destConfirmacaoCancelamento = new nfsetipos.tcConfirmacaoCancelamento();
                nfse_simpliss.tcConfirmacaoCancelamento origConfirmacaoCancelamento = ((nfse_simpliss.tcCancelamentoNfse)orig.Item).Confirmacao;
                destConfirmacaoCancelamento.Pedido = new nfsetipos.tcPedidoCancelamento();
                destConfirmacaoCancelamento.Pedido.InfPedidoCancelamento = new nfsetipos.tcInfPedidoCancelamento();
                destConfirmacaoCancelamento.Pedido.InfPedidoCancelamento.Id = origConfirmacaoCancelamento.Pedido.InfPedidoCancelamento.Id;
                // CodigoCancelamento goes from string to Int32 to SByte, so "2" becomes 2, while
                // values outside -128..127 throw OverflowException and non-numeric text throws
                // FormatException.
                destConfirmacaoCancelamento.Pedido.InfPedidoCancelamento.CodigoCancelamento = Convert.ToSByte(Int32.Parse(origConfirmacaoCancelamento.Pedido.InfPedidoCancelamento.CodigoCancelamento));
                destConfirmacaoCancelamento.Pedido.InfPedidoCancelamento.CodigoCancelamentoSpecified = true;
                destConfirmacaoCancelamento.Pedido.InfPedidoCancelamento.IdentificacaoNfse = new nfsetipos.tcIdentificacaoNfse();
                destConfirmacaoCancelamento.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj = new nfsetipos.tcCpfCnpj();
                // The CPF/CNPJ in the confirmation is always labelled Cnpj, whatever kind the
                // server returned.
                destConfirmacaoCancelamento.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.ItemElementName = nfsetipos.ItemChoiceType.Cnpj;
                destConfirmacaoCancelamento.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item = origConfirmacaoCancelamento.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item;
                destConfirmacaoCancelamento.Pedido.InfPedidoCancelamento.IdentificacaoNfse.InscricaoMunicipal = origConfirmacaoCancelamento.Pedido.InfPedidoCancelamento.IdentificacaoNfse.InscricaoMunicipal;
                destConfirmacaoCancelamento.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CodigoMunicipio = origConfirmacaoCancelamento.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CodigoMunicipio;
                destConfirmacaoCancelamento.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero = origConfirmacaoCancelamento.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero;
                // The server's DataHoraCancelamento becomes DataHora in the caller's schema.
                destConfirmacaoCancelamento.DataHora = origConfirmacaoCancelamento.DataHoraCancelamento;
                destRetCancelamento.NfseCancelamento[0].Confirmacao = destConfirmacaoCancelamento;
                dest.Item = destRetCancelamento;
            }

            return dest;
        }

        /// <summary>
        /// Copies a note's data into the caller's tcInfNfse field by field. ValoresNfse, the
        /// provider address, OrgaoGerador, Servico, Prestador and Tomador are copied only when
        /// present, and the method returns early when there is no DeclaracaoPrestacaoServico,
        /// leaving the rest of the destination unset. Some values are normalized on the way:
        /// Rps.Status is always 1, the provider's CPF/CNPJ is always labelled Cnpj, and
        /// Intermediario, ConstrucaoCivil and OutrasInformacoes are cleared.
        /// </summary>
        private void ConverteNfse(nfse_simpliss.tcInfNfse nfseOrig, nfsetipos.tcInfNfse nfseDest)
        {
            
            nfseDest.Id = nfseOrig.Id;
            nfseDest.Numero = nfseOrig.Numero;
            nfseDest.CodigoVerificacao = nfseOrig.CodigoVerificacao;
            nfseDest.DataEmissao = nfseOrig.DataEmissao;
			nfseDest.OutrasInformacoes = null;
			if (nfseOrig.ValoresNfse != null)
            {
                nfseDest.ValoresNfse = new nfsetipos.tcValoresNfse();
                nfseDest.ValoresNfse.BaseCalculo = nfseOrig.ValoresNfse.BaseCalculo;
                nfseDest.ValoresNfse.BaseCalculoSpecified = nfseOrig.ValoresNfse.BaseCalculoSpecified;
                nfseDest.ValoresNfse.Aliquota = nfseOrig.ValoresNfse.Aliquota;
                nfseDest.ValoresNfse.AliquotaSpecified = nfseOrig.ValoresNfse.AliquotaSpecified;
                nfseDest.ValoresNfse.ValorIss = nfseOrig.ValoresNfse.ValorIss;
                nfseDest.ValoresNfse.ValorIssSpecified = nfseOrig.ValoresNfse.ValorIssSpecified;
                nfseDest.ValoresNfse.ValorLiquidoNfse = nfseOrig.ValoresNfse.ValorLiquidoNfse;
            }
            nfseDest.ValorCredito = nfseOrig.ValorCredito;
            nfseDest.ValorCreditoSpecified = nfseOrig.ValorCreditoSpecified;
			if (nfseOrig.Prestador.Endereco != null)
			{
				nfseDest.EnderecoPrestadorServico = new nfsetipos.tcEndereco();
				nfseDest.EnderecoPrestadorServico.Endereco = nfseOrig.Prestador.Endereco.Endereco;
				nfseDest.EnderecoPrestadorServico.Numero = nfseOrig.Prestador.Endereco.Numero;
				nfseDest.EnderecoPrestadorServico.Complemento = nfseOrig.Prestador.Endereco.Complemento;
				nfseDest.EnderecoPrestadorServico.Bairro = nfseOrig.Prestador.Endereco.Bairro;
				nfseDest.EnderecoPrestadorServico.CodigoMunicipioSpecified = nfseOrig.Prestador.Endereco.CodigoMunicipioSpecified;
				nfseDest.EnderecoPrestadorServico.CodigoMunicipio = nfseOrig.Prestador.Endereco.CodigoMunicipio;
				// Uf is turned into text with ToString, and the country code goes through
				// Convert.ToInt16, which throws OverflowException for values above 32767.
				nfseDest.EnderecoPrestadorServico.Uf = nfseOrig.Prestador.Endereco.Uf.ToString();
				nfseDest.EnderecoPrestadorServico.CodigoPais = Convert.ToInt16(nfseOrig.Prestador.Endereco.CodigoPais);
                nfseDest.EnderecoPrestadorServico.CodigoPaisSpecified = nfseOrig.Prestador.Endereco.CodigoPaisSpecified;
                nfseDest.EnderecoPrestadorServico.Cep = nfseOrig.Prestador.Endereco.Cep;
			}
            if (nfseOrig.OrgaoGerador != null)
            {
                nfseDest.OrgaoGerador = new nfsetipos.tcIdentificacaoOrgaoGerador();
                nfseDest.OrgaoGerador.CodigoMunicipio = nfseOrig.OrgaoGerador.CodigoMunicipio;
                nfseDest.OrgaoGerador.Uf = nfseOrig.OrgaoGerador.Uf.ToString();
            }
			// Without a declaration, the number, verification code, dates, values and addresses
			// copied so far are all the caller gets.
			if (nfseOrig.DeclaracaoPrestacaoServico == null) return;
			nfseDest.DeclaracaoPrestacaoServico = new nfsetipos.tcDeclaracaoPrestacaoServico();
			nfseDest.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico = new nfsetipos.tcInfDeclaracaoPrestacaoServico();
			nfsetipos.tcInfDeclaracaoPrestacaoServico destInfDeclaracaoPrestacaoServico = nfseDest.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico;
			nfse_simpliss.tcInfDeclaracaoPrestacaoServico origInfDeclaracaoPrestacaoServico = nfseOrig.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico;
			destInfDeclaracaoPrestacaoServico.Rps = new nfsetipos.tcInfRps();
			destInfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps = new nfsetipos.tcIdentificacaoRps();
			destInfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Numero = origInfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Numero;
			destInfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Serie = origInfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Serie;
			destInfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Tipo = origInfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Tipo;
			destInfDeclaracaoPrestacaoServico.Rps.DataEmissao = origInfDeclaracaoPrestacaoServico.Rps.DataEmissao;
			// The RPS status is reported as 1 whatever the server returned.
			destInfDeclaracaoPrestacaoServico.Rps.Status = 1;
			if (origInfDeclaracaoPrestacaoServico.Rps.RpsSubstituido != null)
			{
				destInfDeclaracaoPrestacaoServico.Rps.RpsSubstituido = new nfsetipos.tcIdentificacaoRps();
				destInfDeclaracaoPrestacaoServico.Rps.RpsSubstituido.Numero = origInfDeclaracaoPrestacaoServico.Rps.RpsSubstituido.Numero;
				destInfDeclaracaoPrestacaoServico.Rps.RpsSubstituido.Serie = origInfDeclaracaoPrestacaoServico.Rps.RpsSubstituido.Serie;
				destInfDeclaracaoPrestacaoServico.Rps.RpsSubstituido.Tipo = origInfDeclaracaoPrestacaoServico.Rps.RpsSubstituido.Tipo;
			}
			destInfDeclaracaoPrestacaoServico.Competencia = origInfDeclaracaoPrestacaoServico.Competencia;
			if (origInfDeclaracaoPrestacaoServico.Servico != null)
			{
				destInfDeclaracaoPrestacaoServico.Servico = new nfsetipos.tcDadosServico();
				nfse_simpliss.tcDadosServico origDados = origInfDeclaracaoPrestacaoServico.Servico;
				nfsetipos.tcDadosServico destDados = destInfDeclaracaoPrestacaoServico.Servico;
				if (origDados.Valores != null)
				{
					destInfDeclaracaoPrestacaoServico.Servico.Valores = new nfsetipos.tcValoresDeclaracaoServico();
					nfse_simpliss.tcValoresDeclaracaoServico origValores = origDados.Valores;
					nfsetipos.tcValoresDeclaracaoServico destValores = destDados.Valores;
					destValores.ValorServicos = origValores.ValorServicos;
					destValores.ValorDeducoesSpecified = origValores.ValorDeducoesSpecified;
					destValores.ValorDeducoes = origValores.ValorDeducoes;
					destValores.ValorPisSpecified = origValores.ValorPisSpecified;
					destValores.ValorPis = origValores.ValorPis;
					destValores.ValorCofinsSpecified = origValores.ValorCofinsSpecified;
					destValores.ValorCofins = origValores.ValorCofins;
					destValores.ValorInssSpecified = origValores.ValorInssSpecified;
					destValores.ValorInss = origValores.ValorInss;
					destValores.ValorIrSpecified = origValores.ValorIrSpecified;
					destValores.ValorIr = origValores.ValorIr;
					destValores.ValorCsllSpecified = origValores.ValorCsllSpecified;
					destValores.ValorCsll = origValores.ValorCsll;
					destValores.OutrasRetencoesSpecified = origValores.OutrasRetencoesSpecified;
					destValores.OutrasRetencoes = origValores.OutrasRetencoes;
					destValores.ValorIssSpecified = origValores.ValorIssSpecified;
					destValores.ValorIss = origValores.ValorIss;
					destValores.AliquotaSpecified = origValores.AliquotaSpecified;
					destValores.Aliquota = origValores.Aliquota;
					destValores.DescontoIncondicionadoSpecified = origValores.DescontoIncondicionadoSpecified;
					destValores.DescontoIncondicionado = origValores.DescontoIncondicionado;
					destValores.DescontoCondicionadoSpecified = origValores.DescontoCondicionadoSpecified;
					destValores.DescontoCondicionado = origValores.DescontoCondicionado;
				}
				destDados.IssRetido = origDados.IssRetido;
                destDados.ResponsavelRetencaoSpecified = origDados.ResponsavelRetencaoSpecified;
                destDados.ResponsavelRetencao = origDados.ResponsavelRetencao;
                // ItemListaServico and CodigoPais are converted to text with ToString, since the
                // caller's schema holds them as strings.
                destDados.ItemListaServico = origDados.ItemListaServico.ToString();
				destDados.CodigoCnaeSpecified = origDados.CodigoCnaeSpecified;
				destDados.CodigoCnae = origDados.CodigoCnae;
				destDados.CodigoTributacaoMunicipio = origDados.CodigoTributacaoMunicipio;
				destDados.Discriminacao = origDados.Discriminacao;
				destDados.CodigoMunicipio = origDados.CodigoMunicipio;
				destDados.CodigoPais = origDados.CodigoPais.ToString();
				destDados.ExigibilidadeISS = origDados.ExigibilidadeISS;
				destDados.MunicipioIncidenciaSpecified = origDados.MunicipioIncidenciaSpecified;
				destDados.MunicipioIncidencia = origDados.MunicipioIncidencia;
				destDados.NumeroProcesso = origDados.NumeroProcesso;
			}
			if (origInfDeclaracaoPrestacaoServico.Prestador != null)
			{
				destInfDeclaracaoPrestacaoServico.Prestador = new nfsetipos.tcIdentificacaoPrestador();
				destInfDeclaracaoPrestacaoServico.Prestador.CpfCnpj = new nfsetipos.tcCpfCnpj();
                destInfDeclaracaoPrestacaoServico.Prestador.CpfCnpj.ItemElementName = nfsetipos.ItemChoiceType.Cnpj;
				destInfDeclaracaoPrestacaoServico.Prestador.CpfCnpj.Item = origInfDeclaracaoPrestacaoServico.Prestador.CpfCnpj.Item;
				destInfDeclaracaoPrestacaoServico.Prestador.InscricaoMunicipal = origInfDeclaracaoPrestacaoServico.Prestador.InscricaoMunicipal;
			}

			if (origInfDeclaracaoPrestacaoServico.Tomador != null)
			{
				destInfDeclaracaoPrestacaoServico.Tomador = new nfsetipos.tcDadosTomador();
				destInfDeclaracaoPrestacaoServico.Tomador.IdentificacaoTomador = new nfsetipos.tcIdentificacaoTomador();
				destInfDeclaracaoPrestacaoServico.Tomador.IdentificacaoTomador.CpfCnpj = new nfsetipos.tcCpfCnpj();
                // The taker's kind follows the source: Cnpj stays Cnpj and anything else becomes
                // Cpf, unlike the provider above.
                destInfDeclaracaoPrestacaoServico.Tomador.IdentificacaoTomador.CpfCnpj.ItemElementName = (origInfDeclaracaoPrestacaoServico.Tomador.IdentificacaoTomador.CpfCnpj.ItemElementName == nfse_simpliss.ItemChoiceType.Cnpj ? nfsetipos.ItemChoiceType.Cnpj : nfsetipos.ItemChoiceType.Cpf);
                destInfDeclaracaoPrestacaoServico.Tomador.IdentificacaoTomador.CpfCnpj.Item = origInfDeclaracaoPrestacaoServico.Tomador.IdentificacaoTomador.CpfCnpj.Item;
				destInfDeclaracaoPrestacaoServico.Tomador.IdentificacaoTomador.InscricaoMunicipal = origInfDeclaracaoPrestacaoServico.Tomador.IdentificacaoTomador.InscricaoMunicipal;
				destInfDeclaracaoPrestacaoServico.Tomador.RazaoSocial = origInfDeclaracaoPrestacaoServico.Tomador.RazaoSocial;
				if (origInfDeclaracaoPrestacaoServico.Tomador.Endereco != null)
				{
					destInfDeclaracaoPrestacaoServico.Tomador.Endereco = new nfsetipos.tcEndereco();
					destInfDeclaracaoPrestacaoServico.Tomador.Endereco.Endereco = origInfDeclaracaoPrestacaoServico.Tomador.Endereco.Endereco;
					destInfDeclaracaoPrestacaoServico.Tomador.Endereco.Numero = origInfDeclaracaoPrestacaoServico.Tomador.Endereco.Numero;
					destInfDeclaracaoPrestacaoServico.Tomador.Endereco.Complemento = origInfDeclaracaoPrestacaoServico.Tomador.Endereco.Complemento;
					destInfDeclaracaoPrestacaoServico.Tomador.Endereco.Bairro = origInfDeclaracaoPrestacaoServico.Tomador.Endereco.Bairro;
					destInfDeclaracaoPrestacaoServico.Tomador.Endereco.CodigoMunicipioSpecified = origInfDeclaracaoPrestacaoServico.Tomador.Endereco.CodigoMunicipioSpecified;
					destInfDeclaracaoPrestacaoServico.Tomador.Endereco.CodigoMunicipio = origInfDeclaracaoPrestacaoServico.Tomador.Endereco.CodigoMunicipio;
                    destInfDeclaracaoPrestacaoServico.Tomador.Endereco.Uf = origInfDeclaracaoPrestacaoServico.Tomador.Endereco.Uf.ToString();
                    destInfDeclaracaoPrestacaoServico.Tomador.Endereco.CodigoPaisSpecified = origInfDeclaracaoPrestacaoServico.Tomador.Endereco.CodigoPaisSpecified;
                    destInfDeclaracaoPrestacaoServico.Tomador.Endereco.CodigoPais = Convert.ToInt16(origInfDeclaracaoPrestacaoServico.Tomador.Endereco.CodigoPais);
                    // Cep is converted to text with ToString for the caller's schema.
                    destInfDeclaracaoPrestacaoServico.Tomador.Endereco.Cep = origInfDeclaracaoPrestacaoServico.Tomador.Endereco.Cep.ToString();
				}
				if (origInfDeclaracaoPrestacaoServico.Tomador.Contato != null)
				{
					destInfDeclaracaoPrestacaoServico.Tomador.Contato = new nfsetipos.tcContato();
					destInfDeclaracaoPrestacaoServico.Tomador.Contato.Email = origInfDeclaracaoPrestacaoServico.Tomador.Contato.Email;
					destInfDeclaracaoPrestacaoServico.Tomador.Contato.Telefone = origInfDeclaracaoPrestacaoServico.Tomador.Contato.Telefone;
				}
			}
			destInfDeclaracaoPrestacaoServico.Intermediario = null;
			destInfDeclaracaoPrestacaoServico.ConstrucaoCivil = null;
			destInfDeclaracaoPrestacaoServico.RegimeEspecialTributacaoSpecified = origInfDeclaracaoPrestacaoServico.RegimeEspecialTributacaoSpecified;
			destInfDeclaracaoPrestacaoServico.RegimeEspecialTributacao = origInfDeclaracaoPrestacaoServico.RegimeEspecialTributacao;
			destInfDeclaracaoPrestacaoServico.OptanteSimplesNacional = origInfDeclaracaoPrestacaoServico.OptanteSimplesNacional;
			destInfDeclaracaoPrestacaoServico.IncentivoFiscal = origInfDeclaracaoPrestacaoServico.IncentivoFiscal;
		}

		/// <summary>
		/// Each overload copies Codigo, Mensagem and Correcao one to one for a different generated
		/// message-list type; this one serves ConverteCancelarNfseResposta. An empty source array
		/// returns at once and leaves dest.MensagemRetorno null rather than empty.
		/// </summary>
		private void ConverteListaMensagemRetorno(nfse_simpliss.CancelarNfseRespostaListaMensagemRetorno orig, nfsetipos.ListaMensagemRetorno dest)
		{
            int i;
			if (orig.MensagemRetorno.Length == 0) return;
			dest.MensagemRetorno = new nfsetipos.tcMensagemRetorno[orig.MensagemRetorno.Length];
			for (i = 0; i < orig.MensagemRetorno.Length; i++)
			{
				dest.MensagemRetorno[i] = new nfsetipos.tcMensagemRetorno();
				dest.MensagemRetorno[i].Codigo = orig.MensagemRetorno[i].Codigo;
				dest.MensagemRetorno[i].Mensagem = orig.MensagemRetorno[i].Mensagem;
				dest.MensagemRetorno[i].Correcao = orig.MensagemRetorno[i].Correcao;
			}
		}

		/// <summary>
		/// Serves ConverteEnviarLoteRpsResposta for the message list of a lot receipt.
		/// </summary>
		private void ConverteListaMensagemRetorno(nfse_simpliss.EnviarLoteRpsRespostaListaMensagemRetorno orig, nfsetipos.ListaMensagemRetorno dest)
		{
            int i;
			if (orig.MensagemRetorno.Length == 0) return;
			dest.MensagemRetorno = new nfsetipos.tcMensagemRetorno[orig.MensagemRetorno.Length];
			for (i = 0; i < orig.MensagemRetorno.Length; i++)
			{
				dest.MensagemRetorno[i] = new nfsetipos.tcMensagemRetorno();
				dest.MensagemRetorno[i].Codigo = orig.MensagemRetorno[i].Codigo;
				dest.MensagemRetorno[i].Mensagem = orig.MensagemRetorno[i].Mensagem;
				dest.MensagemRetorno[i].Correcao = orig.MensagemRetorno[i].Correcao;
			}
		}

        /// <summary>
        /// Serves ConverteConsultarLoteRpsResposta for the message list of a lot query.
        /// </summary>
        private void ConverteListaMensagemRetorno(nfse_simpliss.ConsultarLoteRpsRespostaListaMensagemRetorno orig, nfsetipos.ListaMensagemRetorno dest)
        {
            int i;
            if (orig.MensagemRetorno.Length == 0) return;
            dest.MensagemRetorno = new nfsetipos.tcMensagemRetorno[orig.MensagemRetorno.Length];
            for (i = 0; i < orig.MensagemRetorno.Length; i++)
            {
                dest.MensagemRetorno[i] = new nfsetipos.tcMensagemRetorno();
                dest.MensagemRetorno[i].Codigo = orig.MensagemRetorno[i].Codigo;
                dest.MensagemRetorno[i].Mensagem = orig.MensagemRetorno[i].Mensagem;
                dest.MensagemRetorno[i].Correcao = orig.MensagemRetorno[i].Correcao;
            }
        }

        /// <summary>
        /// Serves ConverteConsultarNfseRpsResposta and ConverteConsultarNfseResposta; the
        /// range-query reply is handled with this RPS-query message type.
        /// </summary>
        private void ConverteListaMensagemRetorno(nfse_simpliss.ConsultarNfseRpsRespostaListaMensagemRetorno orig, nfsetipos.ListaMensagemRetorno dest)
        {
            int i;
            if (orig.MensagemRetorno.Length == 0) return;
            dest.MensagemRetorno = new nfsetipos.tcMensagemRetorno[orig.MensagemRetorno.Length];
            for (i = 0; i < orig.MensagemRetorno.Length; i++)
            {
                dest.MensagemRetorno[i] = new nfsetipos.tcMensagemRetorno();
                dest.MensagemRetorno[i].Codigo = orig.MensagemRetorno[i].Codigo;
                dest.MensagemRetorno[i].Mensagem = orig.MensagemRetorno[i].Mensagem;
                dest.MensagemRetorno[i].Correcao = orig.MensagemRetorno[i].Correcao;
            }
        }

        private void ConverteListaMensagemRetorno(nfse_simpliss.GerarNfseRespostaListaMensagemRetorno orig, nfsetipos.ListaMensagemRetorno dest)
		{
            int i;
			if (orig.MensagemRetorno.Length == 0) return;
			dest.MensagemRetorno = new nfsetipos.tcMensagemRetorno[orig.MensagemRetorno.Length];
			for (i = 0; i < orig.MensagemRetorno.Length; i++)
			{
				dest.MensagemRetorno[i] = new nfsetipos.tcMensagemRetorno();
				dest.MensagemRetorno[i].Codigo = orig.MensagemRetorno[i].Codigo;
				dest.MensagemRetorno[i].Mensagem = orig.MensagemRetorno[i].Mensagem;
				dest.MensagemRetorno[i].Correcao = orig.MensagemRetorno[i].Correcao;
			}
		}

        /// <summary>
        /// Posts a SOAP 1.1 GerarNfse request over HttpWebRequest and returns the raw reply text.
        /// xml is inserted as it is inside sis:GerarNfseEnvio, with the envelope declaring the
        /// ABRASF namespace as nfse and the XML-DSig namespace as xd. A WebException while getting
        /// the response is logged and an empty string is returned; errors while opening or writing
        /// the request stream are not caught here and reach BeltaroEnviarLoteRps, which turns them
        /// into E99.
        /// </summary>
        private string Transmite(string url, X509Certificate2 certificado, string operacao, string xml)
        {
            string soap = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:sis=\"http://www.sistema.com.br/Sistema.Ws.Nfse\" xmlns:nfse=\"http://www.abrasf.org.br/nfse.xsd\" xmlns:xd=\"http://www.w3.org/2000/09/xmldsig#\"><soapenv:Header/><soapenv:Body><sis:GerarNfse><sis:GerarNfseEnvio>" + xml + "</sis:GerarNfseEnvio></sis:GerarNfse></soapenv:Body></soapenv:Envelope>";

            Log.WriteLine("URL DO SOAP: " + url);
			Log.WriteLine("SOAP Enviado\r\n" + soap);

            // Same process-wide settings as the proxy calls; they are set before WebRequest.Create
            // so the new connection uses them.
            System.Net.ServicePointManager.Expect100Continue = false;
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
			HttpWebRequest webreq = (HttpWebRequest)WebRequest.Create(url);

            // The client certificate is attached only for https addresses, matching the
            // proxy-based senders.
            if (url.StartsWith("https"))
            {
                webreq.ClientCertificates.Add(certificado);
            }
			webreq.Method = "POST";
			webreq.ContentType = "text/xml;charset=UTF-8";
			// The SOAPAction header names GerarNfse in the service contract; a server that routes
			// by this header needs it to match the operation in the body.
			webreq.Headers.Add("SOAPAction", "http://www.sistema.com.br/Sistema.Ws.Nfse/INfseService/GerarNfse");

			UTF8Encoding encoding = new UTF8Encoding();
            Byte[] bytes = encoding.GetBytes(soap);
            // ContentLength is the UTF-8 byte count rather than the character count, so accented
            // text is measured correctly, and it has to be set before GetRequestStream.
            webreq.ContentLength = bytes.Length;

            Stream stream = webreq.GetRequestStream();
            stream.Write(bytes, 0, bytes.Length);
            // Closing the request stream completes the body before GetResponse reads the reply.
            stream.Close();


            string retorno = "";
            try
            {
                // GetResponse throws WebException for HTTP error statuses as well as for network
                // failures, so a SOAP fault returned with an error status ends in the catch below.
                WebResponse webresp = webreq.GetResponse();
                // StreamReader without an encoding argument decodes the reply as UTF-8, switching
                // only if a byte order mark says otherwise.
                StreamReader f = new StreamReader(webresp.GetResponseStream());
                retorno = f.ReadToEnd();
                f.Close();

                Log.WriteLine("RESPOSTA ORIGINAL: \n" + retorno);

            }
            catch (WebException ex)
            {
                // Only the message is logged; the body of an error response is not read, so the
                // caller sees an empty string.
                Log.WriteLine("WebException: " + ex.Message);

            }
            // Either the full reply text or an empty string, never null.
            return retorno;
        }
	}
}
