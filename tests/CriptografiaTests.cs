using System.Security.Cryptography;
using DriverFaceService.DriverFaceConfig.Negocio;

namespace DriverFaceTests
{
    /// <summary>
    /// A password encrypted by one instance comes back from another; text that is not
    /// its output is refused.
    /// </summary>
    public class CriptografiaTests
    {
        [Fact]
        public void SenhaCriptografadaVoltaDescriptografada()
        {
            var cifrada = new criptografia().CriptografarSenha("s3nh@-do-leitor");
            Assert.NotEqual("s3nh@-do-leitor", cifrada);
            Assert.Equal("s3nh@-do-leitor", new criptografia().DescriptografarSenha(cifrada));
        }

        [Fact]
        public void TextoQueNaoESaidaERecusado()
        {
            Assert.Throws<FormatException>(() => new criptografia().DescriptografarSenha("não é base64!"));
            Assert.Throws<CryptographicException>(() => new criptografia().DescriptografarSenha(Convert.ToBase64String(new byte[16])));
        }
    }
}
