/*
 * Person record tied to a pendency and a manager device id through DeviceInfo, holding card data,
 * long pis and cpf values, biometric status strings and biometry entries.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace DriverFaceBrimeno.Entity.Pendencys
{
    public class UpdatePersonREP : DeviceInfo
    {
        private string _personName;

        public string operationId { get; set; }
        public int cardNumber { get; set; }
        public string cardTechnology { get; set; }
        public int personId { get; set; }
        public string personName
        {
            // The stored name is never changed. Each read drops every character that is not an
            // ASCII letter, a digit or whitespace, so "A-b 1!" reads as "Ab 1", and a null name
            // reads as an empty string.
            get
            {
                // Remove caracteres especiais do nome
                if (_personName == null)
                {
                    return "";
                }
                return Regex.Replace(_personName, @"[^a-zA-Z0-9\s]", "");
            }
            set
            {
                _personName = value;
            }
        }
        public long pis { get; set; }
        public long cpf { get; set; }
        public string biometricStatus { get; set; }
        public string verifyBiometrics { get; set; }
        /// <summary>
        /// No default is assigned, so this stays null unless it is set.
        /// </summary>
        public List<UpdateBiometry> biometry { get; set; }
    }
}
