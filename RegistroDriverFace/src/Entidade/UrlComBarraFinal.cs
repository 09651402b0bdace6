/*
 * Holds a URL that always ends in "/" or is empty; the setter normalizes every assignment.
 */
using System;

namespace RegistroDriverFace.Entidade
{
    public class UrlComBarraFinal
    {
        private  string _valor = string.Empty;

        public string Valor
        {
            get => _valor;
            set => _valor = string.IsNullOrWhiteSpace(value) ? string.Empty :
   value.EndsWith("/") ? value : value + "/";
        }

        public UrlComBarraFinal(string valor)
        {
            Valor = valor ?? string.Empty;
        }

        public static implicit operator string(UrlComBarraFinal url) => url.Valor;
        /// <summary>
        /// Assigning a plain string, as VerificaRegistro does for UrlDBSenior, normalizes it
        /// through this conversion.
        /// </summary>
        public static implicit operator UrlComBarraFinal(string valor) => new UrlComBarraFinal(valor);

        public override string ToString() => Valor;
    }
}
