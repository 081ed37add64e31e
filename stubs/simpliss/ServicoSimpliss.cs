// Stand-in (stubs/): o web service NFS-e SimplISS de Blumenau, que não se alcança daqui.
// Um pequeno servidor SOAP 1.1 em loopback que faz o trabalho das operações que o plug-in chama
// (RecepcionarLoteRps, GerarNfse, ConsultarLoteRps, ConsultarNfseRps, ConsultarNfseFaixa, CancelarNfse),
// com o estado guardado enquanto roda. Atende pedidos diretos e pedidos por proxy (URI absoluta).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;

namespace simpliss
{
    public class ServicoSimpliss
    {
        private static readonly XNamespace ABRASF = "http://www.abrasf.org.br/nfse.xsd";
        private static readonly XNamespace SISTEMA = "http://www.sistema.com.br/Sistema.Ws.Nfse";
        private const string ENVELOPE = @"<s:Envelope xmlns:s=""http://schemas.xmlsoap.org/soap/envelope/"">";
        private const string CORPO = @"<s:Body xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"">";

        private class Nota
        {
            public string Prestador, CodigoVerificacao, Protocolo, Rps;
            public long Numero;
            public DateTime DataEmissao;
            public XElement Declaracao;
            public bool Cancelada;
        }

        private readonly List<Nota> notas = new List<Nota>();
        private int ultimoProtocolo;
        private TcpListener ouvinte;

        public int Porta;
        public string UltimoPedido;

        public static void Main(string[] args)
        {
            ServicoSimpliss servico = new ServicoSimpliss();
            servico.Inicia(args.Length > 0 ? int.Parse(args[0]) : 8090);
            Console.WriteLine("SimplISS (stand-in) em http://127.0.0.1:" + servico.Porta + "/nfseservice.svc");
            Thread.Sleep(Timeout.Infinite);
        }

        public void Inicia(int porta)
        {
            ouvinte = new TcpListener(IPAddress.Loopback, porta);
            ouvinte.Start();
            Porta = ((IPEndPoint)ouvinte.LocalEndpoint).Port;
            Thread laco = new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient cliente = ouvinte.AcceptTcpClient();
                        ThreadPool.QueueUserWorkItem(_ => Conversa(cliente));
                    }
                }
                catch (SocketException) { }
                catch (ObjectDisposedException) { }
            });
            laco.IsBackground = true;
            laco.Start();
        }

        public void Para()
        {
            ouvinte.Stop();
        }

        private void Conversa(TcpClient cliente)
        {
            using (cliente)
            using (NetworkStream rede = cliente.GetStream())
            {
                string cabecalho = "";
                while (!cabecalho.EndsWith("\r\n\r\n"))
                {
                    int b = rede.ReadByte();
                    if (b < 0) return;
                    cabecalho += (char)b;
                }
                if (Regex.IsMatch(cabecalho, @"^Expect:\s*100-continue", RegexOptions.IgnoreCase | RegexOptions.Multiline))
                    Escreve(rede, "HTTP/1.1 100 Continue\r\n\r\n");
                Match tamanho = Regex.Match(cabecalho, @"^Content-Length:\s*(\d+)", RegexOptions.IgnoreCase | RegexOptions.Multiline);
                byte[] corpo = new byte[tamanho.Success ? int.Parse(tamanho.Groups[1].Value) : 0];
                for (int lido = 0, n; lido < corpo.Length; lido += n)
                    if ((n = rede.Read(corpo, lido, corpo.Length - lido)) == 0) return;

                string situacao = "200 OK", resposta;
                try
                {
                    resposta = Atende(Encoding.UTF8.GetString(corpo));
                }
                catch (Exception ex)
                {
                    situacao = "500 Internal Server Error";
                    resposta = ENVELOPE + "<s:Body><s:Fault><faultcode>s:Client</faultcode>" + new XElement("faultstring", ex.Message) + "</s:Fault></s:Body></s:Envelope>";
                }
                byte[] saida = Encoding.UTF8.GetBytes(resposta);
                Escreve(rede, "HTTP/1.1 " + situacao + "\r\nContent-Type: text/xml; charset=utf-8\r\nContent-Length: " + saida.Length + "\r\nConnection: close\r\n\r\n");
                rede.Write(saida, 0, saida.Length);
            }
        }

        private static void Escreve(NetworkStream rede, string texto)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(texto);
            rede.Write(bytes, 0, bytes.Length);
        }

        public string Atende(string pedido)
        {
            XElement operacao = XDocument.Parse(pedido).Root.Elements().First(e => e.Name.LocalName == "Body").Elements().First();
            XElement envio = operacao.Elements().First();
            string nome = operacao.Name.LocalName;
            object[] conteudo;
            lock (notas)
            {
                UltimoPedido = pedido;
                switch (nome)
                {
                    case "RecepcionarLoteRps": conteudo = RecepcionarLoteRps(envio); break;
                    case "GerarNfse": conteudo = GerarNfse(envio); break;
                    case "ConsultarLoteRps": conteudo = ConsultarLoteRps(envio); break;
                    case "ConsultarNfseRps": conteudo = ConsultarNfseRps(envio); break;
                    case "ConsultarNfseFaixa": conteudo = ConsultarNfseFaixa(envio); break;
                    case "CancelarNfse": conteudo = CancelarNfse(envio); break;
                    default: throw new InvalidOperationException("Operação desconhecida: " + nome);
                }
            }
            XElement resultado = new XElement(SISTEMA + (nome + "Response"), new XElement(SISTEMA + (nome + "Result"), conteudo));
            return ENVELOPE + CORPO + resultado.ToString(SaveOptions.DisableFormatting) + "</s:Body></s:Envelope>";
        }

        private object[] RecepcionarLoteRps(XElement envio)
        {
            XElement lote = Busca(envio, "LoteRps");
            string prestador = CpfCnpj(lote);
            List<XElement> listaRps = Busca(lote, "ListaRps").Elements().ToList();
            List<string> chaves = listaRps.Select(ChaveRps).ToList();
            if (chaves.Any(c => Usado(prestador, c)) || chaves.Distinct().Count() < chaves.Count)
                return RpsJaInformado();

            string protocolo = (++ultimoProtocolo).ToString();
            foreach (XElement rps in listaRps)
                Emite(prestador, rps, protocolo);
            return new object[] { new XElement(ABRASF + "NumeroLote", Valor(lote, "NumeroLote")), new XElement(ABRASF + "DataRecebimento", Agora()), new XElement(ABRASF + "Protocolo", protocolo) };
        }

        private object[] GerarNfse(XElement envio)
        {
            XElement rps = envio.Elements().First();
            string prestador = CpfCnpj(Busca(rps, "Prestador"));
            if (Usado(prestador, ChaveRps(rps)))
                return RpsJaInformado();
            return new object[] { new XElement(ABRASF + "ListaNfse", CompNfse(Emite(prestador, rps, null))) };
        }

        private object[] ConsultarLoteRps(XElement envio)
        {
            string prestador = CpfCnpj(Busca(envio, "Prestador"));
            string protocolo = Valor(envio, "Protocolo");
            List<Nota> lote = notas.Where(n => n.Prestador == prestador && n.Protocolo == protocolo).ToList();
            // This service handles a lot as soon as it arrives, so a known protocol always answers
            // Situacao 4 (processed with success in ABRASF) and an unknown one answers 1 with E86.
            // The ABRASF situations also include 2 (not yet processed) and 3 (processed with
            // errors), which the plug-in never sees here.
            if (lote.Count == 0)
                return new object[] { new XElement(ABRASF + "Situacao", 1) }.Concat(Recusa("E86", "Número do protocolo não encontrado.", "Informe o protocolo recebido no envio do lote.")).ToArray();
            return new object[] { new XElement(ABRASF + "Situacao", 4), new XElement(ABRASF + "ListaNfse", lote.Select(CompNfse)) };
        }

        private object[] ConsultarNfseRps(XElement envio)
        {
            string prestador = CpfCnpj(Busca(envio, "Prestador"));
            string chave = ChaveRps(envio);
            Nota nota = notas.FirstOrDefault(n => n.Prestador == prestador && n.Rps == chave);
            if (nota == null)
                return Recusa("E4", "RPS não encontrado.", "Informe número, série e tipo de um RPS já enviado.");
            return new object[] { CompNfse(nota) };
        }

        private object[] ConsultarNfseFaixa(XElement envio)
        {
            string prestador = CpfCnpj(Busca(envio, "Prestador"));
            long inicial = long.Parse(Valor(envio, "NumeroNfseInicial")), final = long.Parse(Valor(envio, "NumeroNfseFinal"));
            List<Nota> faixa = notas.Where(n => n.Prestador == prestador && n.Numero >= inicial && n.Numero <= final).ToList();
            if (faixa.Count == 0)
                return Recusa("E78", "Nenhuma NFS-e encontrada na faixa informada.", "Informe uma faixa de NFS-e emitidas pelo prestador.");
            return new object[] { new XElement(ABRASF + "ListaNfse", faixa.Select(CompNfse)) };
        }

        private object[] CancelarNfse(XElement envio)
        {
            XElement pedido = Busca(envio, "Pedido");
            XElement identificacao = Busca(pedido, "IdentificacaoNfse");
            string prestador = CpfCnpj(identificacao);
            long numero = long.Parse(Valor(identificacao, "Numero"));
            Nota nota = notas.FirstOrDefault(n => n.Prestador == prestador && n.Numero == numero);
            if (nota == null)
                return Recusa("E78", "NFS-e não encontrada.", "Informe o número de uma NFS-e emitida pelo prestador.");
            if (nota.Cancelada)
                return Recusa("E79", "NFS-e já cancelada.", "Esta NFS-e não pode ser cancelada de novo.");
            nota.Cancelada = true;
            return new object[] { new XElement(ABRASF + "RetCancelamento", new XElement(ABRASF + "Confirmacao", pedido, new XElement(ABRASF + "DataHoraCancelamento", Agora()))) };
        }

        private Nota Emite(string prestador, XElement rps, string protocolo)
        {
            Nota nota = new Nota
            {
                Prestador = prestador,
                Numero = notas.Count(n => n.Prestador == prestador) + 1,
                CodigoVerificacao = Guid.NewGuid().ToString("N").Substring(0, 8).ToUpper(),
                DataEmissao = DateTime.Now,
                Protocolo = protocolo,
                Rps = ChaveRps(rps),
                Declaracao = new XElement(ABRASF + "DeclaracaoPrestacaoServico", rps.Elements())
            };
            notas.Add(nota);
            return nota;
        }

        private static XElement CompNfse(Nota nota)
        {
            return new XElement(ABRASF + "CompNfse", new XElement(ABRASF + "Nfse", new XElement(ABRASF + "InfNfse",
                new XElement(ABRASF + "Numero", nota.Numero),
                new XElement(ABRASF + "CodigoVerificacao", nota.CodigoVerificacao),
                new XElement(ABRASF + "DataEmissao", nota.DataEmissao.ToString("yyyy-MM-ddTHH:mm:ss")),
                nota.Declaracao)));
        }

        private static object[] Recusa(string codigo, string mensagem, string correcao)
        {
            return new object[] { new XElement(ABRASF + "ListaMensagemRetorno", new XElement(ABRASF + "MensagemRetorno",
                new XElement(ABRASF + "Codigo", codigo), new XElement(ABRASF + "Mensagem", mensagem), new XElement(ABRASF + "Correcao", correcao))) };
        }

        private static object[] RpsJaInformado()
        {
            return Recusa("E10", "RPS já informado.", "Envie RPS com número ainda não usado pelo prestador.");
        }

        private bool Usado(string prestador, string chaveRps)
        {
            return notas.Any(n => n.Prestador == prestador && n.Rps == chaveRps);
        }

        private static string ChaveRps(XElement elemento)
        {
            XElement identificacao = Busca(elemento, "IdentificacaoRps");
            return Valor(identificacao, "Numero") + "/" + Valor(identificacao, "Serie") + "/" + Valor(identificacao, "Tipo");
        }

        private static string CpfCnpj(XElement elemento)
        {
            return Busca(elemento, "CpfCnpj").Elements().First().Value.Trim();
        }

        private static XElement Busca(XElement elemento, string nome)
        {
            XElement achado = elemento.Descendants().FirstOrDefault(d => d.Name.LocalName == nome);
            if (achado == null)
                throw new InvalidOperationException("Elemento " + nome + " ausente.");
            return achado;
        }

        private static string Valor(XElement elemento, string nome)
        {
            return Busca(elemento, nome).Value.Trim();
        }

        private static string Agora()
        {
            return DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
        }
    }
}
