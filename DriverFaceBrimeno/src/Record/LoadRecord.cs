/*
 * Reads the startup settings for one named configuration from a subkey under the machine-wide
 * registry and fills a WindowsRecord with them. The stored project number decides which extra
 * values are read. Project 1 gets the partner, driver and URL values, and any other number gets
 * the round-polling interval, IP and port. Any failure is logged through Utils and yields null
 * instead of a record.
 */
using DriverFaceBrimeno.Entity;
using System;

namespace DriverFaceBrimeno.Record
{
    public class LoadRecord
    {
        #region Chaves do Windows, onde ficam salvos as configurações iniciais

        /// <summary>
        /// Full registry path of the subkey requested by the latest call; it is static, so every
        /// instance shares it.
        /// </summary>
        static string key;
        //Carregar o registro
        public WindowsRecord Record(string NameRecord)
        {
            // The log folder defaults to Logs under the application base directory, and this stays
            // the fallback when the registry has no LogCaminho value.
            var _record = new WindowsRecord
            {
                LogCaminho = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DriverFacial", "DriverFacial", "Logs")
            };

            try
            {
                key = @"HKEY_LOCAL_MACHINE\SOFTWARE\Brimeno\DriverFacialSeniorX\" + NameRecord;

                // GetValue returns null when the subkey itself is absent, so ToString throws and
                // the catch returns null; a missing value under an existing subkey gives the empty
                // default instead.
                var projeto = Microsoft.Win32.Registry.GetValue(key, "Projeto", "").ToString();

                if (projeto != null)
                {
                    _record.NomeChave = NameRecord;
                    // An empty or non-numeric Projeto makes int.Parse throw, so the whole record
                    // is discarded and null is returned.
                    _record.Projeto = int.Parse(projeto);
                    _record.LogCaminho = Microsoft.Win32.Registry.GetValue(key, "LogCaminho", _record.LogCaminho).ToString();
                    _record.CaminhoInstalacao = Microsoft.Win32.Registry.GetValue(key, "CaminhoInstalacao", "").ToString();

                    // Only code 1 reads the Senior fields; code 2 and any other number go to the
                    // else branch.
                    if (_record.Projeto == (int)Enums.TipoProjeto.DriverFacialSeniorX)
                    {
                        _record.PartnerKey = Microsoft.Win32.Registry.GetValue(key, "PartnerKey", "").ToString();
                        _record.DriverKey = Microsoft.Win32.Registry.GetValue(key, "DriverKey", "").ToString();
                        _record.UrlDB = Microsoft.Win32.Registry.GetValue(key, "UrlDB", "").ToString();
                        _record.UrlDBSenior = Microsoft.Win32.Registry.GetValue(key, "UrlDBSenior", "").ToString();
                        _record.UrlWebSocket = Microsoft.Win32.Registry.GetValue(key, "UrlWebSocket", "").ToString();
                    }

                    else
                    {
                        // The interval has an empty default, so a missing value throws and the
                        // method returns null, while a missing port below defaults to 0.
                        _record.IntervaloPedidoRonda = int.Parse(Microsoft.Win32.Registry.GetValue(key, "IntervaloPedidoHTTP", "").ToString());
                        _record.IpRonda = Microsoft.Win32.Registry.GetValue(key, "IpRonda", "").ToString();
                        _record.PortaRonda = int.Parse(Microsoft.Win32.Registry.GetValue(key, "PortaRonda", 0).ToString());
                    }
                }
                return _record;
            }
            catch (Exception ex)
            {
                new Utils().LogError(ex, "Erro ao carregar registro do Windows. [LoadRecord/Record]");
            }
            return null;
        }

        #endregion
    }
}
