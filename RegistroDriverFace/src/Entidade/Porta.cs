/*
 * Wraps a port number that is checked on construction, with an implicit conversion to int and a
 * validating explicit cast from int.
 */
using System;

namespace RegistroDriverFace.Entidade
{
    public  class Porta
    {
        public int Valor { get; }

        public Porta(int valor)
        {
            // The limits are inclusive: 1024 and 65535 are accepted, and 80 throws.
            if (valor < 1024 || valor > 65535)
                throw new ArgumentOutOfRangeException(nameof(valor), "A porta deve estar entre 1024 e 65535.");
            this.Valor = valor;
        }

        public override string ToString() => Valor.ToString();

        public static implicit operator int(Porta porta) => porta.Valor;

        public static explicit operator Porta(int valor) => new Porta(valor);
    }
}
