// Exemplo de host: faz a parte do integrador NFS-e e nada mais. Carrega o assembly do plug-in,
// acha a classe que implementa IPluginSolucao, lê o arquivo de pedido no tipo Beltaro* da tarefa,
// chama a tarefa e imprime a resposta.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;
using nfsecomum;
using nfsetipos;

namespace integrador_exemplo
{
    public class Integrador
    {
        public static int Main(string[] args)
        {
            // Versao and RetornaURLs need only the task name; every other task needs at least
            // three arguments (task, request file, URL). For example, "ConsultarNfse pedido.xml"
            // has two arguments and gets the usage text with exit code 2.
            if (args.Length == 0 || (args.Length < 3 && args[0] != "Versao" && args[0] != "RetornaURLs"))
            {
                Console.WriteLine("uso: integrador_exemplo.exe Versao | RetornaURLs | <tarefa> <pedido.xml> <url> [<certificado.pfx> <senha>]");
                Console.WriteLine("tarefas: EnviarLoteRps, EnviarLoteRpsSincrono, ConsultarLoteRps, ConsultarNfseRps, ConsultarNfse, CancelarNfse");
                return 2;
            }
            // The plug-in loads before the try block, so a missing DLL or a DLL with no
            // implementing class ends the process with an unhandled exception rather than exit
            // code 1.
            IPluginSolucao plugin = CarregaPlugin(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "plugin_simpliss_blumenau.dll"));
            string resposta = "", homologacao = "";
            try
            {
                // A certificate is built only when a fourth argument is given, with the fifth as
                // its password when present; otherwise the plug-in receives null.
                X509Certificate2 certificado = args.Length > 3 ? new X509Certificate2(args[3], args.Length > 4 ? args[4] : "") : null;
                switch (args[0])
                {
                    case "Versao": plugin.Versao(ref resposta); break;
                    // The plug-in fills two strings, and they are joined into one printed answer.
                    case "RetornaURLs": plugin.RetornaURLs(ref resposta, ref homologacao); resposta = "producao: " + resposta + "\nhomologacao: " + homologacao; break;
                    case "EnviarLoteRps": plugin.BeltaroEnviarLoteRps(Le<BeltaroEnviarLoteRpsEnvio>(args[1]), args[2], certificado, ref resposta); break;
                    case "EnviarLoteRpsSincrono": plugin.BeltaroEnviarLoteRpsSincrono(Le<BeltaroEnviarLoteRpsEnvio>(args[1]), args[2], certificado, 3, 5, ref resposta); break;
                    case "ConsultarLoteRps": plugin.BeltaroConsultarLoteRps(Le<BeltaroConsultarLoteRpsEnvio>(args[1]), args[2], certificado, ref resposta); break;
                    case "ConsultarNfseRps": plugin.BeltaroConsultarNfseRps(Le<BeltaroConsultarNfseRpsEnvio>(args[1]), args[2], certificado, ref resposta); break;
                    case "ConsultarNfse": plugin.BeltaroConsultarNfse(Le<BeltaroConsultarNfseEnvio>(args[1]), args[2], certificado, ref resposta); break;
                    case "CancelarNfse": plugin.BeltaroCancelarNfse(Le<BeltaroCancelarNfseEnvio>(args[1]), args[2], certificado, ref resposta); break;
                    default: Console.WriteLine("tarefa desconhecida: " + args[0]); return 2;
                }
            }
            catch (Exception ex)
            {
                // Any failure reading the request XML, opening the certificate or running the task
                // prints only the exception message and returns 1.
                Console.WriteLine("erro: " + ex.Message);
                return 1;
            }
            // The exit codes are 0 for success, 1 for a caught error and 2 for a usage error or an
            // unknown task.
            Console.WriteLine(resposta);
            return 0;
        }

        public static IPluginSolucao CarregaPlugin(string arquivo)
        {
            // First throws if no class in the assembly implements IPluginSolucao. Activator then
            // needs a public parameterless constructor.
            Type tipo = Assembly.LoadFrom(arquivo).GetTypes().First(t => typeof(IPluginSolucao).IsAssignableFrom(t) && t.IsClass);
            return (IPluginSolucao)Activator.CreateInstance(tipo);
        }

        public static T Le<T>(string arquivo)
        {
            // The file's root element must match T's XmlSerializer mapping, or Deserialize throws,
            // which reaches Main's catch.
            using (FileStream leitor = File.OpenRead(arquivo))
                return (T)new XmlSerializer(typeof(T)).Deserialize(leitor);
        }
    }
}
