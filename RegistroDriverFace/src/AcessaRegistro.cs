/*
 * Reads and writes the driver's settings under HKLM\SOFTWARE, mapping registry values to and from
 * a RegistroConf. VerificaRegistro opens the fixed subkey chain read-only and fills a new
 * RegistroConf, keeping defaults when any level is missing. GravaRegistro opens SOFTWARE for
 * writing and builds the chain through CriarEstruturaRegistro and EnsureSubKey.
 * EscreverValoresComuns then writes the common values plus those chosen by Projeto.
 * AtualizaIntervaloSincronizacao writes a single DWord at any HKLM path, and writing needs write
 * access to HKLM.
 */
using System;
using Microsoft.Win32;
using RegistroDriverFace.Constantes;
using RegistroDriverFace.Entidade;
using static RegistroDriverFace.Constantes.Enums;

namespace RegistroDriverFace
{
    public class AcessaRegistro
    {
        /// <summary>
        /// Every path in this class starts at HKLM under this subkey.
        /// </summary>
        private static readonly string chaveSoftware = "SOFTWARE";

        /// <summary>
        /// Verifica se o registro existe e carrega os dados.
        /// </summary>
        /// <param name="nomeChave">Nome da subchave do projeto</param>
        public static RegistroConf VerificaRegistro(string nomeChave)
        {
            var registro = new RegistroConf();

            using RegistryKey? baseKey = Registry.LocalMachine.OpenSubKey(chaveSoftware);
            // Only the one literal name is recognized; any other nomeChave returns a RegistroConf
            // left at defaults (Projeto 0, reference properties null).
            if (baseKey != null && nomeChave == "Brimeno")
            {
                using RegistryKey? brimenoKey = baseKey.OpenSubKey("Brimeno");
                if (brimenoKey != null)
                {
                    using RegistryKey? driverFacialKey = brimenoKey.OpenSubKey("DriverFacialSeniorX");
                    if (driverFacialKey != null)
                    {
                        // DWord values come back boxed as int; a missing or string-typed value
                        // falls to 0, so a Projeto stored as REG_SZ "2" reads as 0.
                        registro.Projeto = driverFacialKey.GetValue("Projeto") is int projeto ? projeto : 0;
                        registro.TempoComunicacaoInicial = driverFacialKey.GetValue("TempoComunicacaoInicial") is int tempo ? tempo : 0;

                        string? portaStr = driverFacialKey.GetValue("PortaLeitor", "")?.ToString();
                        // Porta's constructor throws for values outside 1024–65535, so a stored 80
                        // makes this method throw instead of returning null.
                        registro.PortaLeitor = int.TryParse(portaStr, out int p) ? new Porta(p) : null;

                        // Missing string values become empty rather than null.
                        registro.DriverKey = driverFacialKey.GetValue("DriverKey")?.ToString() ?? string.Empty;
                        registro.PartnerKey = driverFacialKey.GetValue("PartnerKey")?.ToString() ?? string.Empty;
                        registro.UrlDBSenior = driverFacialKey.GetValue("UrlDBSenior")?.ToString() ?? string.Empty;
                        registro.UrlWebSocket = driverFacialKey.GetValue("UrlWebSocket")?.ToString() ?? string.Empty;
                        registro.CaminhoInstalacao = driverFacialKey.GetValue("CaminhoInstalacao")?.ToString() ?? string.Empty;
                        registro.LogCaminho = driverFacialKey.GetValue("LogCaminho")?.ToString() ?? string.Empty;

                        string? ipServidor = driverFacialKey.GetValue("IpServidorSenior", "")?.ToString();
                        // A non-blank value goes through IpEndereco, which throws on a bad format,
                        // so a stored "10.0.0" escapes this method as a FormatException.
                        registro.IpServidorSenior = string.IsNullOrWhiteSpace(ipServidor) ? null : new IpEndereco(ipServidor);

                        string? portaServidor = driverFacialKey.GetValue("PortaServidorSenior", "")?.ToString();
                        // These ports are stored as strings; "" fails TryParse and leaves the
                        // property null.
                        registro.PortaServidorSenior = int.TryParse(portaServidor, out int ps) ? new Porta(ps) : null;

                        string? ipComunic = driverFacialKey.GetValue("IpComunicacaoSenior", "")?.ToString();
                        registro.IpComunicacaoSenior = string.IsNullOrWhiteSpace(ipComunic) ? null : new IpEndereco(ipComunic);

                        string? portaComunic = driverFacialKey.GetValue("PortaComunicacaoSenior", "")?.ToString();
                        registro.PortaComunicacaoSenior = int.TryParse(portaComunic, out int pc) ? new Porta(pc) : null;

                        // With the "" default, an absent value reads as empty, not null.
                        registro.CaminhoCertificado = driverFacialKey.GetValue("CaminhoCertificado", "")?.ToString();

                        string codigoDriver = driverFacialKey.GetValue("CodigoDriverSenior", "")?.ToString() ?? string.Empty;
                        // Empty or non-numeric text gives null; "15" gives 15.
                        registro.CodigoDriverSenior = int.TryParse(codigoDriver, out int driver) ? driver : null;
                    }
                }
            }

            return registro;
        }

        private RegistroConf registro = new RegistroConf();

        /// <summary>
        /// Returns true on success and never returns false: every failure, including a missing base
        /// key, is rethrown as a FormatException that keeps only the inner message.
        /// </summary>
        public bool GravaRegistro(RegistroConf registro)
        {
            try
            {
                using RegistryKey baseKey = Registry.LocalMachine.OpenSubKey(chaveSoftware, true)
                    ?? throw new InvalidOperationException("Não foi possível abrir a chave base do registro.");

                using RegistryKey key = CriarEstruturaRegistro(baseKey, registro);

                // Runs after CriarEstruturaRegistro has already written Projeto; both writes store
                // the same value.
                EscreverValoresComuns(key, registro);

                return true;
            }
            catch (Exception ex)
            {
                throw new FormatException("Erro ao gravar no registro: " + ex.Message);
            }
        }

        /// <summary>
        /// Cria e retorna a subchave do driver, gravando o projeto configurado.
        /// </summary>
        private RegistryKey CriarEstruturaRegistro(RegistryKey baseKey, RegistroConf registro)
        {
            using RegistryKey brimenoKey = EnsureSubKey(baseKey, "Brimeno");
            // Returned undisposed, so the caller owns it; GravaRegistro disposes it through its
            // using declaration.
            RegistryKey key = EnsureSubKey(brimenoKey, "DriverFacialSeniorX");

            key.SetValue("Projeto", registro.Projeto, RegistryValueKind.DWord);
            return key;
        }

        /// <summary>
        /// Escreve os valores comuns a todos os projetos e os específicos do projeto configurado.
        /// </summary>
        private static void EscreverValoresComuns(RegistryKey key, RegistroConf registro)
        {
            // These values are written for every project type.
            key.SetValue("LogCaminho", registro.LogCaminho, RegistryValueKind.String);
            key.SetValue("LogMesesApagar", registro.LogMesesApagar, RegistryValueKind.DWord);
            key.SetValue("TempoComunicacaoInicial",registro.TempoComunicacaoInicial, RegistryValueKind.DWord);
            key.SetValue("CaminhoInstalacao", registro.CaminhoInstalacao, RegistryValueKind.String);
            // Stored as a DWord; VerificaRegistro reads it back through ToString and int.TryParse.
            key.SetValue("PortaLeitor", registro.PortaLeitor.Valor, RegistryValueKind.DWord);
            key.SetValue("Projeto", registro.Projeto, RegistryValueKind.DWord);

            // Values 1 and 2 select one of two exclusive blocks; any other Projeto writes only the
            // common values.
            if (registro.Projeto == (int)TipoProjeto.RondaX)
            {
                key.SetValue("DriverKey", registro.DriverKey ?? "", RegistryValueKind.String);
                key.SetValue("PartnerKey", registro.PartnerKey ?? "", RegistryValueKind.String);
                key.SetValue("UrlDBSenior", registro.UrlDBSenior ?? "", RegistryValueKind.String);
                key.SetValue("UrlWebSocket", registro.UrlWebSocket ?? "", RegistryValueKind.String);

            }

            if (registro.Projeto == (int)TipoProjeto.RondaXT)
            {
                // Fixed values, not taken from registro.
                key.SetValue("IntervaloPedidoHTTP", 30000, RegistryValueKind.DWord);
                key.SetValue("IntervaloSincronizacao", 10, RegistryValueKind.DWord);
                // All of these are REG_SZ, even ports and the driver code, so SetValue stores each
                // object's ToString text; null becomes "", which VerificaRegistro reads back as
                // null.
                key.SetValue("IpServidorSenior", registro.IpServidorSenior == null ? "" : registro.IpServidorSenior.Valor, RegistryValueKind.String);
                key.SetValue("PortaServidorSenior", registro.PortaServidorSenior == null ? "" : registro.PortaServidorSenior.Valor, RegistryValueKind.String);
                key.SetValue("IpComunicacaoSenior", registro.IpComunicacaoSenior == null ? "" : registro.IpComunicacaoSenior, RegistryValueKind.String);
                key.SetValue("PortaComunicacaoSenior", registro.PortaComunicacaoSenior == null ? "" : registro.PortaComunicacaoSenior, RegistryValueKind.String);
                key.SetValue("CaminhoCertificado", registro.CaminhoCertificado == null ? "" : registro.CaminhoCertificado , RegistryValueKind.String);
                key.SetValue("CodigoDriverSenior", registro.CodigoDriverSenior == null ? "" : registro.CodigoDriverSenior, RegistryValueKind.String);
            }
        }


        /// <summary>
        /// Retorna uma subchave existente ou cria caso não exista.
        /// </summary>
        private RegistryKey EnsureSubKey(RegistryKey parentKey, string subKeyName)
        {
            // Opens the subkey writable if it exists and otherwise creates it; a null from both
            // ends in an exception.
            return parentKey.OpenSubKey(subKeyName, true)
                ?? parentKey.CreateSubKey(subKeyName, true)
                ?? throw new InvalidOperationException($"Não foi possível criar ou abrir a subchave: {subKeyName}");
        }

        public static void AtualizaIntervaloSincronizacao(string nomeChave, int valor)
        {
            // nomeChave is a full path below HKLM, such as SOFTWARE\A\B; Registry.SetValue creates
            // the key if it is absent.
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + nomeChave , "IntervaloSincronizacao", valor, RegistryValueKind.DWord);
        }
    }
}
