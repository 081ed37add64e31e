/*
 * Tests each plug-in task, loading the plug-in through Integrador.CarregaPlugin and running it
 * against a ServicoSimpliss on a free loopback port. Each test reads two things with Valores: the
 * answer string the plug-in fills, and the last SOAP request the service received (UltimoPedido).
 * Valores matches only local names, so namespaces never matter. xUnit builds a new instance per
 * test: the constructor starts the service, moves the process's current directory into a new temp
 * folder and writes configurador.ini there, and Dispose stops the service and restores the
 * directory. Parallelization is turned off because the current directory is shared by the whole
 * process.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;
using integrador_exemplo;
using nfsecomum;
using nfsetipos;
using simpliss;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace tests
{
    // Cada tarefa pelo plug-in carregado como o host de exemplo o carrega, contra o SimplISS (stand-in)
    // em loopback, numa pasta de trabalho nova; o modo gerarNFSe também o alcança pela url dada.
    public class TarefasTests : IDisposable
    {
        /// <summary>
        /// The CNPJ used as the configurador.ini section that turns on gerarNFSe. The
        /// enviar_lote_gerar.xml tests rely on it, for instance when they check the saved lotes
        /// file named after it.
        /// </summary>
        private const string GERAR = "22222222000122";
        /// <summary>
        /// The test output folder, kept absolute: the constructor changes the current directory, so
        /// relative paths to the DLL, certificate or pedidos would otherwise resolve inside the
        /// temp folder.
        /// </summary>
        private static readonly string PASTA = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Read during field initialization, before the constructor switches directories, so
        /// Dispose can put the original back.
        /// </summary>
        private readonly string diretorioOriginal = Directory.GetCurrentDirectory();
        private readonly ServicoSimpliss servico = new ServicoSimpliss();
        private readonly IPluginSolucao plugin = Integrador.CarregaPlugin(Path.Combine(PASTA, "plugin_simpliss_blumenau.dll"));
        private readonly X509Certificate2 certificado = new X509Certificate2(Path.Combine(PASTA, "certificado.pfx"), "1234");
        private readonly string url;

        public TarefasTests()
        {
            // Port 0 lets the OS choose a free port; Inicia stores the real one in Porta, so url
            // can only be built after this call.
            servico.Inicia(0);
            url = "http://127.0.0.1:" + servico.Porta + "/nfseservice.svc";
            // A new folder per test keeps the lotes files and configurador.ini written by one test
            // from reaching the next.
            string pasta = Path.Combine(Path.GetTempPath(), "simpliss_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(pasta);
            Directory.SetCurrentDirectory(pasta);
            // [GERAR] is the only section, so the lines a test appends later (enviaISS, enviaCNAE)
            // also fall under it.
            File.WriteAllText("configurador.ini", "[" + GERAR + "]\ngerarNFSe=sim\n");
        }

        public void Dispose()
        {
            servico.Para();
            Directory.SetCurrentDirectory(diretorioOriginal);
        }

        /// <summary>
        /// Loads request objects from PASTA/pedidos with Integrador.Le, so every test starts from
        /// the same saved requests.
        /// </summary>
        private static T Pedido<T>(string arquivo)
        {
            return Integrador.Le<T>(Path.Combine(PASTA, "pedidos", arquivo));
        }

        private string EnviaLote(string arquivo = "enviar_lote.xml")
        {
            return EnviaLote(Pedido<BeltaroEnviarLoteRpsEnvio>(arquivo));
        }

        /// <summary>
        /// The plug-in returns its answer through the ref string, which starts empty; the other
        /// helpers below follow the same pattern.
        /// </summary>
        private string EnviaLote(BeltaroEnviarLoteRpsEnvio envio)
        {
            string resposta = "";
            plugin.BeltaroEnviarLoteRps(envio, url, certificado, ref resposta);
            return resposta;
        }

        private string ConsultaLote(string arquivo)
        {
            string resposta = "";
            plugin.BeltaroConsultarLoteRps(Pedido<BeltaroConsultarLoteRpsEnvio>(arquivo), url, certificado, ref resposta);
            return resposta;
        }

        private string ConsultaNfseRps(BeltaroConsultarNfseRpsEnvio envio)
        {
            string resposta = "";
            plugin.BeltaroConsultarNfseRps(envio, url, certificado, ref resposta);
            return resposta;
        }

        private string ConsultaNfse(BeltaroConsultarNfseEnvio envio)
        {
            string resposta = "";
            plugin.BeltaroConsultarNfse(envio, url, certificado, ref resposta);
            return resposta;
        }

        private string Cancela()
        {
            string resposta = "";
            plugin.BeltaroCancelarNfse(Pedido<BeltaroCancelarNfseEnvio>("cancelar_nfse.xml"), url, certificado, ref resposta);
            return resposta;
        }

        // Os valores dos elementos no caminho de nomes locais dado (o primeiro em qualquer nível).
        private static string[] Valores(string xml, params string[] caminho)
        {
            // The first step matches at any depth and each later step goes only into direct
            // children. For example, "Tomador", "Endereco", "CodigoMunicipio" gives one value per
            // tomador, so a lot with two tomadores yields two values in document order.
            var elementos = XDocument.Parse(xml).Descendants().Where(e => e.Name.LocalName == caminho[0]);
            foreach (string nome in caminho.Skip(1))
                elementos = elementos.Elements().Where(e => e.Name.LocalName == nome);
            return elementos.Select(e => e.Value).ToArray();
        }

        private string[] Enviado(params string[] caminho)
        {
            // Only the most recent request is kept, so an assertion on Enviado must follow the
            // call whose request it checks. In gerarNFSe mode that request is GerarNfse, not the
            // lot.
            return Valores(servico.UltimoPedido, caminho);
        }

        private static string[] Recusa(string resposta)
        {
            // Returns the error codes of the answer, or an empty array when the answer carries no
            // ListaMensagemRetorno.
            return Valores(resposta, "ListaMensagemRetorno", "MensagemRetorno", "Codigo");
        }

        [Fact]
        public void Versao_responde_8()
        {
            string versao = "";
            plugin.Versao(ref versao);
            Assert.Equal("8", versao);
        }

        [Fact]
        public void RetornaURLs_da_os_enderecos_do_SimplISS()
        {
            string producao = "", homologacao = "";
            plugin.RetornaURLs(ref producao, ref homologacao);
            Assert.Equal("http://wsblumenau.simplissweb.com.br/nfseservice.svc?wsdl", producao);
            Assert.Equal("https://wshomologacaoabrasf1.simplissweb.com.br/nfseservice.svc?wsdl", homologacao);
        }

        [Fact]
        public void EnviarLoteRps_envia_o_lote_assinado_e_responde_o_protocolo()
        {
            string resposta = EnviaLote();
            Assert.Equal(new[] { "1" }, Valores(resposta, "EnviarLoteRpsResposta", "NumeroLote"));
            Assert.Equal(new[] { "1" }, Valores(resposta, "EnviarLoteRpsResposta", "Protocolo"));
            Assert.Single(Valores(resposta, "EnviarLoteRpsResposta", "DataRecebimento"));
            // enviar_lote.xml holds two RPS numbered 1 and 2. Each RPS has its own Signature, and
            // the lot has one more directly under EnviarLoteRpsEnvio.
            Assert.Equal(new[] { "1", "2" }, Enviado("ListaRps", "Rps", "InfDeclaracaoPrestacaoServico", "Rps", "IdentificacaoRps", "Numero"));
            Assert.Equal(2, Enviado("ListaRps", "Rps", "Signature").Length);
            Assert.Single(Enviado("EnviarLoteRpsEnvio", "Signature"));
            // serviço no país: sem CodigoPais
            Assert.Empty(Enviado("Servico", "CodigoPais"));
        }

        [Fact]
        public void EnviarLoteRps_regras_da_retencao_e_do_tomador()
        {
            BeltaroEnviarLoteRpsEnvio envio = Pedido<BeltaroEnviarLoteRpsEnvio>("enviar_lote.xml");
            // Gives the second tomador an inscription only to show it is dropped: just the first
            // tomador's 54321 reaches the service.
            envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[1].InfDeclaracaoPrestacaoServico.Tomador.IdentificacaoTomador.InscricaoMunicipal = "999";
            EnviaLote(envio);
            // o RPS 2 tem ISS retido sem responsável: vai como 1; o RPS 1 não retém
            Assert.Equal(new[] { "1" }, Enviado("Servico", "ResponsavelRetencao"));
            // a inscrição do tomador só vai quando ele está no município do prestador
            Assert.Equal(new[] { "54321" }, Enviado("IdentificacaoTomador", "InscricaoMunicipal"));
            // o tomador do exterior (Uf EX) vai com o município 99999 e o seu país
            Assert.Equal(new[] { "4202404", "99999" }, Enviado("Tomador", "Endereco", "CodigoMunicipio"));
            Assert.Equal(new[] { "1058", "639" }, Enviado("Tomador", "Endereco", "CodigoPais"));
            // tomador identificado sem endereço: vai sem a inscrição
            envio = Pedido<BeltaroEnviarLoteRpsEnvio>("enviar_lote.xml");
            // Renumbered to 3 and 4 because the service already holds RPS 1 and 2 for this
            // prestador from the first send and would refuse repeats with E10.
            envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Numero = "3";
            envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Tomador.Endereco = null;
            envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[1].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Numero = "4";
            // A single Protocolo means the second lot was accepted, not refused.
            Assert.Single(Valores(EnviaLote(envio), "EnviarLoteRpsResposta", "Protocolo"));
            Assert.Empty(Enviado("IdentificacaoTomador", "InscricaoMunicipal"));
        }

        [Fact]
        public void EnviarLoteRps_gerarNFSe_gera_a_nota_e_guarda_a_resposta()
        {
            string resposta = EnviaLote("enviar_lote_gerar.xml");
            Assert.Equal(new[] { "7" }, Valores(resposta, "EnviarLoteRpsResposta", "NumeroLote"));
            // In gerarNFSe mode the service only receives GerarNfse, which assigns no protocol.
            // This protocol, like the lotes file checked next, therefore comes from the plug-in.
            Assert.Equal(new[] { "1" }, Valores(resposta, "EnviarLoteRpsResposta", "Protocolo"));
            Assert.True(File.Exists(@"lotes\" + GERAR + ".1"));
            Assert.Equal(new[] { "15" }, Enviado("GerarNfse", "GerarNfseEnvio", "Rps", "InfDeclaracaoPrestacaoServico", "Rps", "IdentificacaoRps", "Numero"));
            Assert.Equal(new[] { "6.00" }, Enviado("Valores", "ValorIss"));
            Assert.Equal(new[] { "702040000" }, Enviado("Servico", "CodigoCnae"));
        }

        [Fact]
        public void EnviarLoteRps_gerarNFSe_sem_ISS_e_sem_CNAE_quando_configurado()
        {
            // The appended keys land under [GERAR], the file's only section, so they apply to the
            // enviar_lote_gerar.xml prestador.
            File.AppendAllText("configurador.ini", "enviaISS=nao\nenviaCNAE=nao\n");
            EnviaLote("enviar_lote_gerar.xml");
            Assert.Equal(new[] { "300.00" }, Enviado("Valores", "ValorServicos"));
            Assert.Empty(Enviado("Valores", "ValorIss"));
            Assert.Empty(Enviado("Servico", "CodigoCnae"));
        }

        [Fact]
        public void EnviarLoteRps_gerarNFSe_responde_E99_sem_o_servico()
        {
            // With the listener stopped the connection fails, and the plug-in reports this as E99
            // in ListaMensagemRetorno rather than throwing.
            servico.Para();
            Assert.Equal(new[] { "E99" }, Recusa(EnviaLote("enviar_lote_gerar.xml")));
        }

        [Fact]
        public void EnviarLoteRpsSincrono_nao_e_implementado()
        {
            string resposta = "";
            NotImplementedException erro = Assert.Throws<NotImplementedException>(() =>
                plugin.BeltaroEnviarLoteRpsSincrono(Pedido<BeltaroEnviarLoteRpsEnvio>("enviar_lote.xml"), url, certificado, 3, 5, ref resposta));
            Assert.Contains("EnviarLoteRpsSincrono", erro.Message);
        }

        [Fact]
        public void ConsultarLoteRps_responde_a_nota_do_lote()
        {
            EnviaLote();
            // The service counts protocols from 1 per instance, so the first lot sent in a fresh
            // test is protocol 1, which consultar_lote.xml asks for.
            string resposta = ConsultaLote("consultar_lote.xml");
            Assert.Equal(new[] { "4" }, Valores(resposta, "Situacao"));
            Assert.Equal(new[] { "1" }, Valores(resposta, "CompNfse", "Nfse", "InfNfse", "Numero"));
            Assert.Equal(new[] { "1" }, Valores(resposta, "IdentificacaoRps", "Numero"));
            Assert.Equal(new[] { "1" }, Enviado("ConsultarLoteRpsEnvio", "Protocolo"));
        }

        [Fact]
        public void ConsultarLoteRps_gerarNFSe_responde_do_arquivo_guardado()
        {
            EnviaLote("enviar_lote_gerar.xml");
            // Stopping the service means the answer can only come from the lotes file saved when
            // the lot was sent.
            servico.Para();
            string resposta = ConsultaLote("consultar_lote_gerar.xml");
            Assert.Equal(new[] { "4" }, Valores(resposta, "Situacao"));
            Assert.Equal(new[] { "1" }, Valores(resposta, "CompNfse", "Nfse", "InfNfse", "Numero"));
            Assert.Equal(new[] { "15" }, Valores(resposta, "IdentificacaoRps", "Numero"));
        }

        [Fact]
        public void ConsultarLoteRps_gerarNFSe_sem_arquivo_consulta_a_faixa()
        {
            EnviaLote("enviar_lote_gerar.xml");
            // With the saved file gone, the plug-in falls back to ConsultarNfseFaixa. The service
            // numbered this prestador's first note 1, so the range starts there.
            File.Delete(@"lotes\" + GERAR + ".1");
            string resposta = ConsultaLote("consultar_lote_gerar.xml");
            Assert.Equal(new[] { "1" }, Enviado("Faixa", "NumeroNfseInicial"));
            Assert.Equal(new[] { "4" }, Valores(resposta, "Situacao"));
            Assert.Equal(new[] { "1" }, Valores(resposta, "CompNfse", "Nfse", "InfNfse", "Numero"));
            Assert.Equal(new[] { "15" }, Valores(resposta, "IdentificacaoRps", "Numero"));
        }

        [Fact]
        public void ConsultarNfseRps_responde_a_nota_do_rps()
        {
            EnviaLote();
            string resposta = ConsultaNfseRps(Pedido<BeltaroConsultarNfseRpsEnvio>("consultar_nfse_rps.xml"));
            Assert.Equal(new[] { "2" }, Valores(resposta, "CompNfse", "Nfse", "InfNfse", "Numero"));
            // XElement.Value joins all the text under IdentificacaoRps, so this single string
            // compares Numero, Serie and Tipo together.
            Assert.Equal(new[] { "2A1" }, Valores(resposta, "IdentificacaoRps"));
        }

        [Fact]
        public void ConsultarNfse_responde_a_faixa_sem_o_ano()
        {
            EnviaLote();
            string resposta = ConsultaNfse(Pedido<BeltaroConsultarNfseEnvio>("consultar_nfse.xml"));
            // The request file carries the numbers with the year in front; because both pass 11
            // digits, they reach the service as 1 and 2.
            Assert.Equal(new[] { "1" }, Enviado("Faixa", "NumeroNfseInicial"));
            Assert.Equal(new[] { "2" }, Enviado("Faixa", "NumeroNfseFinal"));
            Assert.Equal(new[] { "1" }, Valores(resposta, "ListaNfse", "CompNfse", "Nfse", "InfNfse", "Numero"));
            Assert.Equal(new[] { "1" }, Valores(resposta, "IdentificacaoRps", "Numero"));
        }

        [Fact]
        public void ConsultarNfse_so_tira_o_ano_quando_os_dois_numeros_passam_de_11_digitos()
        {
            EnviaLote();
            BeltaroConsultarNfseEnvio envio = Pedido<BeltaroConsultarNfseEnvio>("consultar_nfse.xml");
            // Only the initial number is shortened. The final number keeps its full
            // 202600000000002 (sent as 2 in the previous test), which shows the year is removed
            // only when both numbers are long.
            envio.ConsultarNfseFaixaEnvio.Faixa.NumeroNfseInicial = "1";
            ConsultaNfse(envio);
            Assert.Equal(new[] { "1" }, Enviado("Faixa", "NumeroNfseInicial"));
            Assert.Equal(new[] { "202600000000002" }, Enviado("Faixa", "NumeroNfseFinal"));
        }

        [Fact]
        public void CancelarNfse_cancela_a_nota_sem_o_ano()
        {
            EnviaLote();
            string resposta = Cancela();
            // The cancel request reaches the service with its Pedido signed.
            Assert.Single(Enviado("Pedido", "Signature"));
            string[] identificacao = { "RetCancelamento", "NfseCancelamento", "Confirmacao", "Pedido", "InfPedidoCancelamento", "IdentificacaoNfse" };
            // The service copies the Pedido it received into Confirmacao, so these values show the
            // identification the plug-in sent.
            Assert.Equal(new[] { "00000000001" }, Valores(resposta, identificacao.Concat(new[] { "Numero" }).ToArray()));
            Assert.Equal(new[] { "11111111000111" }, Valores(resposta, identificacao.Concat(new[] { "CpfCnpj", "Cnpj" }).ToArray()));
            Assert.Single(Valores(resposta, "Confirmacao", "DataHora"));
        }

        [Fact]
        public void Recusas_do_servico_voltam_como_ListaMensagemRetorno()
        {
            EnviaLote();
            // The second send repeats RPS 1 and 2 for the same prestador, so the service refuses
            // it with E10. The gerarNFSe pair below gets the same refusal through GerarNfse.
            Assert.Equal(new[] { "E10" }, Recusa(EnviaLote()));
            EnviaLote("enviar_lote_gerar.xml");
            Assert.Equal(new[] { "E10" }, Recusa(EnviaLote("enviar_lote_gerar.xml")));
            Assert.Equal(new[] { "E86" }, Recusa(ConsultaLote("consultar_lote_desconhecido.xml")));

            BeltaroConsultarNfseRpsEnvio rps = Pedido<BeltaroConsultarNfseRpsEnvio>("consultar_nfse_rps.xml");
            rps.ConsultarNfseRpsEnvio.IdentificacaoRps.Numero = "99";
            // RPS 99 was never sent, so the service finds no note and answers E4.
            Assert.Equal(new[] { "E4" }, Recusa(ConsultaNfseRps(rps)));

            BeltaroConsultarNfseEnvio faixa = Pedido<BeltaroConsultarNfseEnvio>("consultar_nfse.xml");
            // The service has issued notes only 1 and 2 to this prestador, so the range 50 to 60
            // is empty and the service answers E78.
            faixa.ConsultarNfseFaixaEnvio.Faixa.NumeroNfseInicial = "202600000000050";
            faixa.ConsultarNfseFaixaEnvio.Faixa.NumeroNfseFinal = "202600000000060";
            Assert.Equal(new[] { "E78" }, Recusa(ConsultaNfse(faixa)));

            Cancela();
            // The first Cancela cancels note 1, and asking again for the same note gives E79.
            Assert.Equal(new[] { "E79" }, Recusa(Cancela()));
        }
    }
}
