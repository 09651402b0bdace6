using SkiaSharp;

namespace DriverFaceService.Servico
{
    /// <summary>
    /// Logging through DriverFaceBrimeno.Utils, card number conversions and photo handling shared
    /// by the service.
    /// </summary>
    public static class Utils
    {
        private static readonly HttpClient httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        public static void Erro(Exception ex, string numeroSerie = "")
        {
            Console.WriteLine($"[ERRO] {ex.Message}");
            new DriverFaceBrimeno.Utils().LogError(ex, "", numeroSerie);
        }

        public static void Erro(string? mensagem, string numeroSerie = "")
        {
            Console.WriteLine($"[ERRO] {mensagem}");
            new DriverFaceBrimeno.Utils().LogError(mensagem ?? "", numeroSerie);
        }

        public static void Logs(string mensagem, string numeroSerie)
        {
            new DriverFaceBrimeno.Utils().LogInfo(mensagem, numeroSerie);
        }

        /// <summary>
        /// The photo as the reader takes it: a JPEG of the given quality that fits in largura x
        /// altura (keeping its proportion, never enlarged, when manterProporcao is set), as Base64.
        /// Null when the bytes are not an image.
        /// </summary>
        public static string? FormatarImagemPadraoLeitor(byte[]? imagem, int largura, int altura, int qualidade, bool manterProporcao)
        {
            try
            {
                if (imagem == null || imagem.Length == 0)
                    return null;

                using SKBitmap? original = SKBitmap.Decode(imagem);
                if (original == null)
                    return null;

                int novaLargura = largura, novaAltura = altura;
                if (manterProporcao)
                {
                    double escala = Math.Min(1.0, Math.Min((double)largura / original.Width, (double)altura / original.Height));
                    novaLargura = Math.Max(1, (int)(original.Width * escala));
                    novaAltura = Math.Max(1, (int)(original.Height * escala));
                }

                using SKBitmap redimensionada = original.Resize(new SKImageInfo(novaLargura, novaAltura), new SKSamplingOptions(SKFilterMode.Linear));
                using SKImage foto = SKImage.FromBitmap(redimensionada);
                using SKData jpeg = foto.Encode(SKEncodedImageFormat.Jpeg, qualidade);
                return Convert.ToBase64String(jpeg.ToArray());
            }
            catch (Exception ex)
            {
                Erro(ex);
                return null;
            }
        }

        /// <summary>
        /// A Wiegand 26 card as printed, facility code followed by a five-digit code ("12345678"
        /// is facility 123, code 45678), to the 24-bit number the reader reads
        /// (123 * 65536 + 45678 = 8106606).
        /// </summary>
        public static string ConvertWg26toWg10(string cartao)
        {
            long numero = long.Parse(cartao);
            return ((numero / 100000) * 65536 + numero % 100000).ToString();
        }

        /// <summary>
        /// The 24-bit number the reader reads back to the printed Wiegand 26 card: 8106606 gives
        /// "12345678".
        /// </summary>
        public static string ConvertWg10toWg26(string cartao)
        {
            long numero = long.Parse(cartao);
            return ((numero / 65536) * 100000 + numero % 65536).ToString();
        }

        /// <summary>
        /// True for a printed Wiegand 26 card: digits only, a facility code from 0 to 255 and a
        /// code from 0 to 65535.
        /// </summary>
        public static bool ValidaCartao(string cartao)
        {
            if (!Isnumero(cartao) || cartao.Length > 8)
                return false;
            long numero = long.Parse(cartao);
            return numero / 100000 <= 255 && numero % 100000 <= Provedor.Constantes.NUMERO_MAXIMO_WIEGAND;
        }

        public static bool Isnumero(string valor)
        {
            return !string.IsNullOrEmpty(valor) && valor.All(char.IsDigit);
        }

        /// <summary>
        /// Null when the photo cannot be downloaded.
        /// </summary>
        public static async Task<byte[]?> DownloadImageAsync(string url)
        {
            try
            {
                return await httpClient.GetByteArrayAsync(url);
            }
            catch (Exception ex)
            {
                Erro($"Não foi possível baixar a foto {url}: {ex.Message}");
                return null;
            }
        }
    }
}
