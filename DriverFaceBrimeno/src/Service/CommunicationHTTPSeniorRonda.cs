/*
 * Reads people and their photos from a Senior Ronda server over plain HTTP, at the address and
 * port held by the WindowsRecord given at construction. Each request method first calls
 * ResetHeader to build a fresh HttpClient in the shared field, then disposes that client through
 * its using block when the request ends, so one client never serves two requests. Failures are
 * logged rather than thrown: ListPersons falls back to an empty list and SearchPhoto to null.
 */
using DriverFaceBrimeno.Entity;
using Newtonsoft.Json;
using System.Net.Http.Headers;

namespace DriverFaceBrimeno.Service
{
    internal class CommunicationHTTPSeniorRonda
    {
        private WindowsRecord reg;
        private HttpClient httpClient;
        /// <summary>
        /// Compared with the 50-character slice of the base64 photo that starts at index 100; a
        /// match makes SearchPhoto return null instead of the bytes.
        /// </summary>
        private string photoEmpty = "PlEDAAEAAAABAAAAAAAAAAD////l5eWZmZkAAAD/2wBDAAIBAQ";
        public CommunicationHTTPSeniorRonda(WindowsRecord record)
        {
            reg = record;
        }

        private void ResetHeader()
        {
            httpClient = new HttpClient();
            httpClient.BaseAddress = new Uri("http://" + reg.IpRonda + ":" + reg.PortaRonda);
            httpClient.DefaultRequestHeaders.Clear();
            httpClient.DefaultRequestHeaders.Accept.Clear();
            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        }


        internal async Task<List<PersonRonda>> ListPersons()
        {
            string url = "servlet/pessoas/data/";
            List<PersonRonda> persons = new List<PersonRonda>();
            ResetHeader();
            try
            {
                using (httpClient)
                {
                    new Utils().LogSenior("[ENDPOINT]: " + this.httpClient.BaseAddress + url);

                    HttpResponseMessage response = await httpClient.GetAsync(url);
                    if (response.IsSuccessStatusCode)
                    {
                        string json = await response.Content.ReadAsStringAsync();
                        new Utils().LogSenior("[RESPOSTA] [" + url + "]: " + json.Replace("\n", "").Replace(" ", ""));
                        // A JSON body without listaPessoas gives an empty list.
                        persons = JsonConvert.DeserializeObject<People>(json)?.listaPessoas ?? new List<PersonRonda>();
                        new Utils().LogInfo($"[{persons.Count}] usuários cadastrados na base da Senior");
                        return persons;
                    }
                    else
                    {
                        // A non-success status is only logged; control falls through to return the
                        // empty list created above.
                        new Utils().LogError("Erro na solicitação. [CommunicationHTTP/ListDevice]"
                            + (response.StatusCode.ToString() != "" ? $"Código de status: {response.StatusCode.ToString()}" : ""));
                    }
                }
            }
            catch (Exception ex)
            {
                new Utils().LogError(ex, "Erro ao fazer requisição da lista de pessoas com facial no Senior Ronda. [CommunicationHTTPSeniorRonda/ListPersons]");
            }
            return persons;
        }

        /// <summary>
        /// Returns the raw photo bytes for one person id, or null on a non-success status, on a
        /// photo matching photoEmpty, or on any exception.
        /// </summary>
        internal async Task<byte[]> SearchPhoto(string idPerson)
        {
            string url = "servlet/fotos/?idtpes=" + idPerson;
            byte[] photo = null;
            ResetHeader();
            try
            {
                using (httpClient)
                {
                    new Utils().LogSenior("[ENDPOINT]: " + this.httpClient.BaseAddress + url);

                    HttpResponseMessage response = await httpClient.GetAsync(url);
                    if (response.IsSuccessStatusCode)
                    {
                        Stream conteudo = await response.Content.ReadAsStreamAsync();
                        photo = new byte[conteudo.Length];
                        await conteudo.ReadAsync(photo, 0, photo.Length);
                        var img = Convert.ToBase64String(photo);

                        
                        // A base64 string shorter than 150 characters makes Substring throw; the
                        // catch below then returns null, so very small photos never come back.
                        if (img.Substring(100, 50) == photoEmpty)
                        {
                            return null;
                        }

                        // Logs only a slice of up to 100 characters from position 3900, empty for
                        // a shorter photo.
                        new Utils().LogSenior("[RESPOSTA] [" + url + "]: ..." + img[Math.Min(3900, img.Length)..Math.Min(4000, img.Length)] + "...");
                        

                    }
                    else
                    {
                        new Utils().LogError("Erro na solicitação. [CommunicationHTTP/SearchPhoto]"
                            + (response.StatusCode.ToString() != "" ? $"Código de status: {response.StatusCode.ToString()}" : ""));
                    }
                }
                // Reached on success, and also on a non-success status, where photo is still null.
                return photo;
            }
            catch (Exception ex)
            {
                new Utils().LogError(ex, "Erro ao fazer requisição de foto [id: " + idPerson + "] no Senior Ronda. [CommunicationHTTPSeniorRonda/SearchPhoto]");
                return null;
            }
        }
    }
}
