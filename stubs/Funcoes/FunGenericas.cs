// Stand-in (stubs/): Funcoes, a biblioteca de funções do integrador NFS-e (o host), que não se tem aqui.
// Só BuscaComplementosConfigurador: lê os complementos por CNPJ do arquivo configurador.ini
// na pasta de trabalho, em seções [cnpj] com linhas chave=valor.
using System;
using System.IO;

namespace Funcoes
{
    public static class FunGenericas
    {
        public const string ARQUIVO = "configurador.ini";

        public static string BuscaComplementosConfigurador(string cnpj, string chave)
        {
            if (!File.Exists(ARQUIVO))
                return "";
            string secao = "";
            foreach (string bruta in File.ReadAllLines(ARQUIVO))
            {
                string linha = bruta.Trim();
                if (linha.StartsWith("[") && linha.EndsWith("]"))
                    secao = linha.Substring(1, linha.Length - 2).Trim();
                else if (secao == cnpj.Trim() && linha.Contains("="))
                {
                    string[] partes = linha.Split(new char[] { '=' }, 2);
                    if (partes[0].Trim().Equals(chave, StringComparison.OrdinalIgnoreCase))
                        return partes[1].Trim();
                }
            }
            return "";
        }
    }
}
