/*
 * Wraps an IPv4 text that has passed two checks, so any IpEndereco that exists holds a validated
 * address. It converts implicitly to string, and the explicit cast from string also validates.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;

namespace RegistroDriverFace.Entidade
{
    public  class IpEndereco
    {
        public string Valor { get; }

        public IpEndereco(string valor)
        {
            if (string.IsNullOrWhiteSpace(valor))
                throw new ArgumentException("O IP não pode estar vazio.", nameof(valor));

            if (!IpRegex.IsMatch(valor))
                throw new FormatException("O formato do IP deve ser no estilo xxx.xxx.xxx.xxx");

            if (!IPAddress.TryParse(valor, out var _))
                throw new FormatException("O valor informado não é um IP válido.");

            this.Valor = valor;
        }

        public override string ToString() => Valor;

        public static implicit operator string(IpEndereco ip) => ip.Valor;

        public static explicit operator IpEndereco(string valor) => new IpEndereco(valor);

        /// <summary>
        /// Requires exactly four dot-separated groups of one to three digits.
        /// </summary>
        static readonly Regex IpRegex = new(@"^(\d{1,3}\.){3}\d{1,3}$", RegexOptions.Compiled);
    }
}
