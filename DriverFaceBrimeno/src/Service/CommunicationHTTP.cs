/*
 * Wraps a remote REST service for devices, people, cards, photos, pending items and access
 * decisions. Each method that talks to the server builds its request through CreateRequest, sends
 * it on one HttpClient shared by every instance, logs the raw response and maps the JSON onto an
 * entity type. Most reads return the parsed object, or null on a non-success status. Posts return
 * true/false or nothing. Any exception inside a method's try, including a timeout or a body that
 * cannot be parsed, is logged and ends the process with Environment.Exit(1), so callers never
 * receive it.
 */
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using DriverFaceBrimeno.Entity;
using DriverFaceBrimeno.Entity.Pendencys;
using Newtonsoft.Json;
using JsonSerializer = System.Text.Json.JsonSerializer;

namespace DriverFaceBrimeno.Service;

/// <summary>
/// Each instance holds only its record and its logger. The connection pool lives in the static
/// client, so creating several instances does not create several clients.
/// </summary>
public class CommunicationHTTP
{
    /// <summary>
    /// Static, so every instance shares one client. Its BaseAddress and Timeout are therefore
    /// global, not per instance.
    /// </summary>
    private static readonly HttpClient httpClient = new HttpClient();
    /// <summary>
    /// Supplies the base URL, which is used only by the first instance, and the partner_key and
    /// driver_key header values that CreateRequest reads on every request.
    /// </summary>
    private readonly WindowsRecord regs;
    private Utils utils = new Utils();

    public CommunicationHTTP(WindowsRecord record)
    {
        regs = record;
        // Only the first record's UrlDBSenior is used; later instances keep the existing address
        // and timeout, which cannot change once the client has sent a request.
        // Relative endpoints such as "device" resolve against it, so a base path without a
        // trailing slash loses its last segment.
        if (httpClient.BaseAddress == null)
        {
            httpClient.BaseAddress = new Uri(regs.UrlDBSenior);
            // Applies to every call, including photo downloads. A request running past ten seconds
            // is cancelled, the resulting exception reaches the calling method's catch, and the
            // process exits.
            httpClient.Timeout = TimeSpan.FromSeconds(10);
        }
    }

    /// <summary>
    /// Every request passes through here, so the key headers reflect regs at send time. A relative
    /// url is resolved against the shared BaseAddress, while an absolute one replaces it. The
    /// endpoint is logged before sending, so it appears in the log even when the send later fails.
    /// </summary>
    private HttpRequestMessage CreateRequest(HttpMethod method, string url, HttpContent? content = null)
    {
        var request = new HttpRequestMessage(method, url);
        utils.LogSenior($"[ENDPOINT] {url}", "");
        // JSON is requested on every call, including the photo download, whose bytes are read
        // whatever content type comes back.
        request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

        // Inclui chaves customizadas
        if (!string.IsNullOrWhiteSpace(regs.PartnerKey))
            request.Headers.Add("partner_key", regs.PartnerKey);

        // Blank or whitespace keys are left out rather than sent empty. Headers.Add validates the
        // value and throws on characters a header cannot hold, which ends in the caller's catch.
        if (!string.IsNullOrWhiteSpace(regs.DriverKey))
            request.Headers.Add("driver_key", regs.DriverKey);

        if (content != null)
            request.Content = content;

        return request;
    }

    /// <summary>
    /// Fetches the device list from "device" and logs each device's network identification and port
    /// before returning the list.
    /// </summary>
    public async Task<List<Device>?> ListDevice()
    {
        try
        {
            var endpoint = $"device";
            var request = CreateRequest(HttpMethod.Get, endpoint);

            // ConfigureAwait(false) lets the rest of the method resume on a thread-pool thread
            // instead of the caller's context.
            HttpResponseMessage response = await httpClient.SendAsync(request).ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
            {
                var responseContentString = await response.Content.ReadAsStringAsync();
                utils.LogSenior($"[RESPOSTA] [{endpoint}] [device] {responseContentString}","");                 
                // If the body is the JSON literal null, Newtonsoft returns null and the List
                // constructor throws ArgumentNullException, so that case also reaches the catch
                // and exits.
                var dispositivos = new List<Device>(JsonConvert.DeserializeObject<List<Device>>(responseContentString));
                // Each entry gets a leading ", " and the first two characters are cut off when
                // logging. Devices a:1 and b:2 build ", a:1, b:2" and log "a:1, b:2". With no
                // devices the string stays empty and nothing is logged after the colon.
                var ipsDispositivos = "";
                foreach (var dispositivo in dispositivos)
                    ipsDispositivos += $", {dispositivo.NetworkIdentification}:{dispositivo.NetworkPort}";
                utils.LogInfo($"[{dispositivos.Count}] dispositivos recebidos: {(ipsDispositivos.Length > 2 ? ipsDispositivos[2..] : "")}","");
                return dispositivos;                 
            }
            else
            {
                // HttpResponseMessage.ToString() gives the status code, reason and headers, not
                // the response body.
                utils.LogError($"Erro na solicitação. [CommunicationHTTP/ListDevice] Response: {response.ToString()}","");
                return null;                 
            }
        }
        catch (Exception ex)
        {
            utils.LogError($"Não foi possível enviar [device] -> O serviço será reiniciado {ex.Message}","");
            // The process ends here with code 1. The return below is never reached and only keeps
            // the method compiling; the same holds for every catch in this class.
            Environment.Exit(1);
            return null;
        }
    }

    /// <summary>
    /// Reads the area-control settings from "datamart/areacontrol" as DeviceGmt entries. It returns
    /// the list, returns null on a non-success status, and exits the process on any exception.
    /// </summary>
    public async Task<List<DeviceGmt>?> GetGmt()
    {
        var retries = 3;

        for (var i = 0; i < retries; i++)
            try
            {
                string endpoint = $"datamart/areacontrol";
                var request = CreateRequest(HttpMethod.Get, endpoint);

                HttpResponseMessage response = await httpClient.SendAsync(request).ConfigureAwait(false);

                if (response.IsSuccessStatusCode)
                {
                    var responseContentString = await response.Content.ReadAsStringAsync();
                    utils.LogSenior($"[RESPOSTA] [{endpoint}] [datamart/areacontrol] {responseContentString}","");  
                    // As in ListDevice, a JSON null body makes the List constructor throw and
                    // leads to process exit.
                    var gmt = new List<DeviceGmt>(JsonConvert.DeserializeObject<List<DeviceGmt>>(responseContentString));
                    utils.LogInfo($"[{gmt.Count}] configurações de gmt recebidas","");
                    return gmt;
                }
                else
                {
                    utils.LogError($"Erro na solicitação. [datamart/areacontrol] Response: {response.ToString()}","");
                    return null;
                }
            }
            catch (Exception ex)
            {
                utils.LogError($"Não foi possível enviar [datamart/areacontrol] -> O serviço será reiniciado {ex.Message}","");
                Environment.Exit(1);
            }

        return null;
    }

    /// <summary>
    /// Fetches one device by id. The deserialized value is returned directly, so a JSON null body
    /// yields null just as a non-success status does.
    /// </summary>
    public async Task<Device?> RequestDevice(long idDevice)
    {
        var endpoint = $"device/{idDevice}";
        try
        {
            var request = CreateRequest(HttpMethod.Get, endpoint);

            HttpResponseMessage response = await httpClient.SendAsync(request).ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
            {
                var responseContentString = await response.Content.ReadAsStringAsync();
                utils.LogSenior($"[RESPOSTA] [{endpoint}] [{endpoint}] {responseContentString}","");
                return JsonConvert.DeserializeObject<Device>(responseContentString);
            }
            else
            {
                utils.LogError($"Erro na solicitação. [CommunicationHTTP/RequestDevice] Response: {response.ToString()}","");
                return null;                 
            }
        }
        catch (Exception ex)
        {
            utils.LogError(ex, $"Erro ao fazer requisição HTTP. [device/{idDevice}]","");
            utils.LogError($"Não foi possível enviar [device/{idDevice}] -> O serviço será reiniciado","");
            Environment.Exit(1);
            return null;
        }
    }

    /// <summary>
    /// Gets the cards for the access id from "device/access/{Id}/card". The result is null on a
    /// non-success status or a JSON null body, and an empty list when the server sends [].
    /// </summary>
    public async Task<List<AccessCard>?> RequestCard(long Id)
    {
        try
        {
            string endpoint = $"device/access/{Id}/card";
            var request = CreateRequest(HttpMethod.Get, endpoint);

            HttpResponseMessage response = await httpClient.SendAsync(request).ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
            {
                var responseContentString = await response.Content.ReadAsStringAsync();
                utils.LogSenior($"[RESPOSTA] [{endpoint}] [{endpoint}] {responseContentString}","");
                return JsonConvert.DeserializeObject<List<AccessCard>>(responseContentString);
            }
            else
            {
                utils.LogError($"Erro na solicitação. [device/access/{Id}/card] Response: {response.ToString()}",""); 
                return null;
            }
        }
        catch (Exception ex)
        {
            utils.LogError(ex, $"Erro ao fazer requisição HTTP. [device/access/{Id}/card]","");
            utils.LogError($"Não foi possível enviar [device/access/{Id}/card] -> O serviço será reiniciado","");
            Environment.Exit(1);
            return null;
        }
    }

    /// <summary>
    /// Looks up person info by manager device and card number. On a non-success status it returns
    /// null and logs that the card number from the pending item will be used as received.
    /// </summary>
    public async Task<Person?> RequestPersonCard(int DeviceId, string CardNumber)
    {
        try
        {
            // Thread.Sleep blocks the calling thread for two seconds before every lookup, unlike
            // the Task.Delay in RequestPendency, which yields the thread. Each call therefore
            // takes at least two seconds.
            Thread.Sleep(2000);
            string endpoint = $"datamart/person/info?managerDeviceId={DeviceId}&cardNumber={CardNumber}";
            var request = CreateRequest(HttpMethod.Get, endpoint);

            HttpResponseMessage response = await httpClient.SendAsync(request).ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
            {
                var responseContentString = await response.Content.ReadAsStringAsync();
                utils.LogSenior($"[RESPOSTA] [{endpoint}] [{endpoint}] {responseContentString}","");
                return JsonConvert.DeserializeObject<Person>(responseContentString);
            }
            else
            {
                utils.LogSenior($"[RESPOSTA] [{endpoint}] [{endpoint}] Resposta: {response.StatusCode} o driver vai enviar o cartão {CardNumber} da pessoa conforme veio na pendencia", "");                
                utils.LogError($"Erro na solicitação. [CommunicationHTTP/RequestPerson] Response: {response.ToString()}", "");            
                return null;
            }
        }
        catch (Exception ex)
        {
            utils.LogError(ex, $"Erro ao fazer requisição HTTP. [datamart/person/info?managerDeviceId={DeviceId}&cardNumber={CardNumber}]","");
            utils.LogError($"Não foi possível enviar [datamart/person/info?managerDeviceId={DeviceId}&cardNumber={CardNumber}] -> O serviço será reiniciado","");
            Environment.Exit(1);
            return null;
        }
    }

    /// <summary>
    /// Takes the same query parameters as RequestPersonCard but calls the photo path, with no
    /// delay. The body is mapped onto Person, or null is returned on a non-success status.
    /// </summary>
    public async Task<Person?> RequestPerson(int DeviceId, string CardNumber)
    {
        try
        {
            string endpoint = $"datamart/person/photo?managerDeviceId={DeviceId}&cardNumber={CardNumber}";
            var request = CreateRequest(HttpMethod.Get, endpoint);

            HttpResponseMessage response = await httpClient.SendAsync(request).ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
            {
                var responseContentString = await response.Content.ReadAsStringAsync();                
                utils.LogSenior($"[RESPOSTA] [{endpoint}] [{endpoint}] {responseContentString}","");                
                return JsonConvert.DeserializeObject<Person>(responseContentString);
            }
            else
            {
                utils.LogError($"Erro na solicitação. [CommunicationHTTP/RequestPerson] Response: {response.ToString()}", "");
                return null;
            }
        }
        catch (Exception ex)
        {
            utils.LogError(ex, $"Erro ao fazer requisição HTTP. [datamart/person/photo?managerDeviceId={DeviceId}&cardNumber={CardNumber}]","");
            utils.LogError($"Não foi possível enviar [datamart/person/photo?managerDeviceId={DeviceId}&cardNumber={CardNumber}] -> O serviço será reiniciado","");
            Environment.Exit(1);
            return null;
        }
    }
    
    /// <summary>
    /// Looks a person up by person id instead of card number and maps the result onto PersonInfo
    /// rather than Person. DeviceId is a long here, while the card variants take an int.
    /// </summary>
    public async Task<PersonInfo?> RequestPersonID(long DeviceId, int personID)
    {
        try
        {
            string endpoint = $"datamart/person/info?managerDeviceId={DeviceId}&personId={personID}";
            var request = CreateRequest(HttpMethod.Get, endpoint);

            HttpResponseMessage response = await httpClient.SendAsync(request).ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
            {
                var responseContentString = await response.Content.ReadAsStringAsync();
                utils.LogSenior($"[RESPOSTA] [{endpoint}] {responseContentString}", "");

                return JsonConvert.DeserializeObject<PersonInfo>(responseContentString);
            }
            else
            {
                utils.LogError($"Erro na solicitação. [CommunicationHTTP/RequestPerson] Response: {response.ToString()}", "");
                return null;
            }
        }
        catch (Exception ex)
        {
            // Only the exception is logged in this catch, without the restart line the other
            // methods write, before the process exits.
            utils.LogError(ex, $"Erro ao fazer requisição HTTP. [CommunicationHTTP/RequestPerson]", "");
            Environment.Exit(1);
            return null;
        }


    }

    /// <summary>
    /// Lists the people with photos for one device as Person objects. It returns null on a
    /// non-success status or a JSON null body.
    /// </summary>
    public async Task<List<Person>?> RequestAccessPhotos(long DeviceId)
    {
        try
        {
            string endpoint = $"device/access/{DeviceId}/photo";
            var request = CreateRequest(HttpMethod.Get, endpoint);

            HttpResponseMessage response = await httpClient.SendAsync(request).ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
            {
                var responseContentString = await response.Content.ReadAsStringAsync();                
                utils.LogSenior($"[RESPOSTA] [{endpoint}] {responseContentString}","");                
                return JsonConvert.DeserializeObject<List<Person>>(responseContentString);
            }
            else
            {
                utils.LogError($"Erro na solicitação. [device/access/{DeviceId}/photo] Response: {response.ToString()}", "");
                return null;
            }
        }
        catch (Exception ex)
        {
            utils.LogError(ex, $"Erro ao fazer requisição HTTP. [device/access/{DeviceId}/photo]","");
            new Utils().LogError($"Não foi possível enviar [device] -> O serviço será reiniciado","");
            Environment.Exit(1);
            return null;
        }
    }

    /// <summary>
    /// Downloads one photo and returns it as Base64; three bytes, for example, become four Base64
    /// characters. There is no null or empty-string result path: EnsureSuccessStatusCode throws on
    /// a non-success status, and the catch then exits the process.
    /// </summary>
    public async Task<string> RequestPhoto(string UrlPhoto)
    {
        try
        {
            // UrlPhoto is passed through unchanged. A relative value resolves against the shared
            // BaseAddress, and an absolute URL goes to its own host.
            string endpoint = UrlPhoto;
            var request = CreateRequest(HttpMethod.Get, endpoint);
            HttpResponseMessage response = await httpClient.SendAsync(request).ConfigureAwait(false);
            response.EnsureSuccessStatusCode(); // Garante que a resposta foi bem-sucedida

            // Extrai o conteúdo da resposta como um stream
            using (var contentStream = await response.Content.ReadAsStreamAsync())
            {
                // Lê o conteúdo da foto como um array de bytes
                var photoBytes = new byte[contentStream.Length];
                // Length is known because SendAsync, with its default completion option, buffers
                // the whole body before returning. The array is therefore sized to the full photo.
                await contentStream.ReadAsync(photoBytes, 0, photoBytes.Length);

                // Converte a foto para Base64
                var base64Image = Convert.ToBase64String(photoBytes);
                utils.LogSenior($"[RESPOSTA] [{endpoint}] Foto recebida com tamanho de {photoBytes.Length}","");
                // Retorna a string da imagem em Base64
                return base64Image;
            }
        }
        catch (Exception ex)
        {
            utils.LogError(ex, $"Erro ao fazer requisição HTTP. [CommunicationHTTP/RequestPhoto]","");
            new Utils().LogError($"Não foi possível enviar [device] -> O serviço será reiniciado","");
            Environment.Exit(1);
            return "";
        }
    }

    /// <summary>
    /// Fetches every pending item from "pendency" with no device filter. RequestPendency with an id
    /// of zero or less calls the same endpoint.
    /// </summary>
    public async Task<ReceivedPendencys?> ReceiveAllPendingIssues()
    {
        try
        {
            string endpoint = $"pendency";
            var request = CreateRequest(HttpMethod.Get, endpoint);

            HttpResponseMessage response = await httpClient.SendAsync(request).ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
            {
                var responseContentString = await response.Content.ReadAsStringAsync();
                utils.LogSenior($"[RESPOSTA] [{endpoint}] {responseContentString}","");                
                return JsonConvert.DeserializeObject<ReceivedPendencys>(responseContentString);
            }
            else
            {
                utils.LogError($"Erro na solicitação. [pendency] Response: {response.ToString()}", "");
                return null;
            }
        }
        catch (Exception ex)
        {
            utils.LogError(ex, $"Erro ao fazer requisição HTTP. [pendency]","");
            new Utils().LogError($"Não foi possível enviar [pendency] -> O serviço será reiniciado","");
            Environment.Exit(1);
            return null;
        }
    }

    /// <summary>
    /// Fetches the pending items for one device, or for all devices when the id is not positive.
    /// </summary>
    public async Task<ReceivedPendencys?> RequestPendency(long idDispositivo)
    {
        try
        {
            // Waits 15 ms before each request without blocking the thread.
            await Task.Delay(15);
            // An id of 42 gives "pendency/device/42", while 0 or -1 gives "pendency". The error
            // log below still shows the device form of the path in both cases.
            string endpoint = idDispositivo > 0 ? $"pendency/device/{idDispositivo}" : $"pendency";
            var request = CreateRequest(HttpMethod.Get, endpoint);

            HttpResponseMessage response = await httpClient.SendAsync(request).ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
            {
                var responseContentString = await response.Content.ReadAsStringAsync();                
                utils.LogSenior($"[RESPOSTA] [{endpoint}] {responseContentString}","");                
                return JsonConvert.DeserializeObject<ReceivedPendencys>(responseContentString);
            }
            else
            {
                utils.LogError($"Erro na solicitação. [pendency/device/{idDispositivo}] Response: {response.ToString()}","");                
                return null;
            }
        }
        catch (Exception ex)
        {
            utils.LogError(ex, $"Erro ao fazer requisição HTTP. [pendency/device/{idDispositivo}]","");
            new Utils().LogError($"Não foi possível enviar [pendency/device/{idDispositivo}] -> O serviço será reiniciado","");
            Environment.Exit(1);
            return null;
        }
    }

    /// <summary>
    /// Posts an online or offline notice for one device to "notify/device/event", the same endpoint
    /// NotificarEvento uses. A non-success status is only logged; exceptions end the process.
    /// </summary>
    public async Task SendNotify(long deviceId, bool status)
    {
        try
        {
            // The 'Z' in the format is a literal character. The time is taken in UTC, as it says,
            // and timezoneOffset is sent as 0.
            Notification notification = new()
            {
                deviceId = deviceId,
                date = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ"),
                timezoneOffset = 0,
                status = status == true ? "ONLINE" : "OFFLINE",
                eventType = status == true ? "DEVICE_ONLINE" : "DEVICE_OFFLINE"
            };
            string endpoint = $"notify/device/event";
            // Wrapping the notification in an array sends a JSON list even for a single event.
            // Newtonsoft keeps Notification's property names as declared.
            var json = JsonConvert.SerializeObject(new[] { notification });
            // Encoding.ASCII turns any non-ASCII character into '?', and the Content-Type charset
            // follows the encoding given here.
            var content = new StringContent(json, Encoding.ASCII, "application/json");
            // Reading the content back is only for the log. StringContent keeps its buffer, so the
            // same content can still be sent afterwards.
            utils.LogSenior($"[ENVIO] {await content.ReadAsStringAsync()}","");
            var request = CreateRequest(HttpMethod.Post, endpoint, content);

            HttpResponseMessage response = await httpClient.SendAsync(request).ConfigureAwait(false);
            if (response.IsSuccessStatusCode)
            {
                var responseContentString = await response.Content.ReadAsStringAsync();              
                // An empty response body logs nothing after the status code; a non-empty one is
                // appended after " - ".
                utils.LogSenior($"[RESPOSTA] [{endpoint}] [Device: {deviceId}] [{response.StatusCode}] {(responseContentString != "" ? " - " + responseContentString : "")}","");                
                return;
            }
            else
            {
                utils.LogError($"Erro ao enviar o comando POST. [notify/device/event] Response: {response.StatusCode}. Content: {response.ToString()}" ,"");
                return;
            }
        }
        catch (Exception ex)
        {
            utils.LogError(ex, $"Erro ao fazer requisição HTTP. [notify/device/event]","");
            new Utils().LogError($"Não foi possível enviar [device] -> O serviço será reiniciado","");
            Environment.Exit(1);
        }
    }

    /// <summary>
    /// Reads the driver record from "driver" using System.Text.Json. That library matches property
    /// names case-sensitively by default, so JSON names that differ from Driver's names leave those
    /// fields at their defaults.
    /// </summary>
    public async Task<Driver?> RequestDriver()
    {
        try
        {
            string endpoint = $"driver";
            var request = CreateRequest(HttpMethod.Get, endpoint);

            HttpResponseMessage response = await httpClient.SendAsync(request).ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
            {
                var responseContentString = await response.Content.ReadAsStringAsync();                
                utils.LogSenior($"[RESPOSTA] [{endpoint}] {responseContentString}","");                
                return JsonSerializer.Deserialize<Driver>(responseContentString);
            }
            else
            {
                utils.LogError($"Erro na solicitação. [RequestDriver] Response: {response.ToString()}","");
                return null;
            }
        }
        catch (Exception ex)
        {
            utils.LogError(ex, $"Erro ao fazer requisição HTTP. [RequestDriver]","");
            utils.LogError($"Não foi possível enviar [RequestDriver] -> O serviço será reiniciado","");
            Environment.Exit(1);
            return null;
        }
    }

    /// <summary>
    /// Reports driver status by posting its id wrapped in a list, so driver 7 is sent as
    /// {"id":[7]}.
    /// </summary>
    public async Task SendDriverStatus(long driver)
    {
        try
        {
            var payload = new { id = new[] { driver } };
            var endpoint = "driver/status";
            var json = JsonSerializer.Serialize(payload);
            var content = new StringContent(json, Encoding.UTF8, "application/json");
            // CreateRequest also logs the endpoint, so each call writes two endpoint lines.
            utils.LogSenior($"[ENDPOINT] {endpoint}","");
            
            utils.LogSenior($"[ENVIO] {await content.ReadAsStringAsync()}","");

            var request = CreateRequest(HttpMethod.Post, endpoint, content);

            HttpResponseMessage response = await httpClient.SendAsync(request).ConfigureAwait(false);
            if (response.IsSuccessStatusCode)
            {
                var responseContentString = await response.Content.ReadAsStringAsync();                
                utils.LogSenior($"[RESPOSTA] [{endpoint}] [/driver/status: {driver}] [{response.StatusCode}] {(responseContentString != "" ? " - " + responseContentString : "")}","");               
                return;
            }
            else
            {
                utils.LogError($"Erro ao enviar o comando POST. [driver/status] Response: {response.StatusCode}. Content: {response.ToString()}" ,"");
                return;
            }
        }
        catch (Exception)
        {
            // Only the restart message is logged here, without the exception itself, before the
            // process exits.
            utils.LogError($"Não foi possível enviar [driver/status] -> O serviço será reiniciado" ,"");
            Environment.Exit(1);            
        }
    }

    /// <summary>
    /// Confirms completed pending items by posting the whole list to "pendency/success". It returns
    /// true on success, false on a non-success status, and exits on exceptions.
    /// </summary>
    public async Task<bool> SendNotifyPendencySuccess(List<PendencySuccess> pendencySuccesses)
    {
        try
        {
            string endpoint = $"pendency/success";
            var json = JsonSerializer.Serialize(pendencySuccesses);

            var content = new StringContent(json, Encoding.UTF8, "application/json");
            var request = CreateRequest(HttpMethod.Post, endpoint, content);

            HttpResponseMessage response = await httpClient.SendAsync(request).ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
            {
                var responseContentString = await response.Content.ReadAsStringAsync();                
                var arrPendencias = "";
                // Ids are logged back to back, so items 5 and 9 give "[5][9]". An empty list posts
                // [] and logs nothing after the label.
                foreach (PendencySuccess p in pendencySuccesses)
                    arrPendencias += $"[{p.PendencyId}]";

                utils.LogSenior($"[RESPOSTA] [{endpoint}] [{response.StatusCode}] Pendências: {arrPendencias}{(responseContentString != "" ? " - " + responseContentString : "")}","");                  
                return true;
            }
            else
            {
                utils.LogError($"Erro na solicitação.[pendency/success] Response: {response.ToString()}"  ,"");
                return false;
            }
        }
        catch (Exception ex)
        {
            utils.LogError(ex, $"Erro ao fazer requisição HTTP. [pendency/success]","");
            new Utils().LogError($"Não foi possível enviar [pendency/success] -> O serviço será reiniciado"  ,"");
            Environment.Exit(1);
            return false;
        }
    }

    /// <summary>
    /// Closes pending items that could not be completed by posting them to "pendency/update". It
    /// follows the same true, false or exit contract as SendNotifyPendencySuccess.
    /// </summary>
    public async Task<bool> FinalizarPendenciaSemSucesso(List<PendencyRemove> pendencyRemove)
    {
        try
        {
            string endpoint = $"pendency/update";
            // System.Text.Json keeps C# property names as written, so pendencyId is sent under
            // exactly that name.
            var json = JsonSerializer.Serialize(pendencyRemove);

            var content = new StringContent(json, Encoding.UTF8, "application/json");
            var request = CreateRequest(HttpMethod.Post, endpoint, content);

            HttpResponseMessage response = await httpClient.SendAsync(request).ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
            {
                var responseContentString = await response.Content.ReadAsStringAsync();                
                var arrPendencias = "";
                foreach (PendencyRemove p in pendencyRemove)
                    arrPendencias += $", {p.pendencyId}";
                // Strips the leading ", ": items 5 and 9 build ", 5, 9", which becomes "5, 9".
                // With no items the string is empty and an empty list is logged.
                var listaPendencias = arrPendencias.Length > 2 ? arrPendencias[2..] : "";

                utils.LogSenior($"[RESPOSTA] [{endpoint}] [{response.StatusCode}] - Pendências removidas [{listaPendencias}]{(responseContentString != "" ? " - " + responseContentString : "")}","");                                
                utils.LogInfo($"As seguintes pendências foram removidas: {listaPendencias}"  ,"");
                return true;
            }
            else
            {
                utils.LogError($"Erro na solicitação.[CommunicationHTTP/SendNotifyPendencySuccess] Response: {response.ToString()}","");
                return false;
            }
        }
        catch (Exception ex)
        {
            utils.LogError(ex, $"Erro ao fazer requisição HTTP. [pendency/update]","");
            new Utils().LogError($"Não foi possível enviar [pendency/update] -> O serviço será reiniciado"  ,"");
            Environment.Exit(1);
            return false;
        }
    }

    /// <summary>
    /// Answers a status pending item for a device. When statusDevice is true, Online builds the
    /// payload with serial, firmware and capacities; otherwise Offline sends only the offline
    /// marker. It returns true on success and false on a non-success status, and the response body
    /// is read but not logged.
    /// </summary>
    public async Task<bool> SendNotifyDeviceStatus(int pendencyId, int deviceId, string numeroSerie, bool statusDevice, int maxFotos, int maxUser, string firmware)
    {
        try
        {
            string endpoint = $"device/status";
            
            DeviceStatus deviceStatus = null;
            if (statusDevice)
                deviceStatus = Online(pendencyId, deviceId, numeroSerie, statusDevice, maxFotos, maxUser, firmware);
            else
                deviceStatus = Offline(pendencyId, deviceId);

            var json = JsonConvert.SerializeObject(deviceStatus);

            // As in SendNotify, non-ASCII characters in the serial number or firmware text are
            // sent as '?'.
            var content = new StringContent(json, Encoding.ASCII, "application/json");
            utils.LogSenior($"[ENVIO] {await content.ReadAsStringAsync()}","");
            var request = CreateRequest(HttpMethod.Post, endpoint, content);

            var response = await httpClient.SendAsync(request).ConfigureAwait(false);
            if (response.IsSuccessStatusCode)
            {
                var responseContentString = await response.Content.ReadAsStringAsync();                
                // The log records the status that was sent, not anything taken from the server's
                // reply.
                utils.LogSenior($"Status do dispositivo [id: {deviceId}] respondido como {(statusDevice ? "[ONLINE]" : "[OFFLINE]")}", "");
                return true;
            }
            else
            {
                utils.LogSenior($"Erro ao tentar informar status do dispositivo [id: {deviceId}]", "");                
                utils.LogError($"Erro ao tentar informar status do dispositivo [id: {deviceId}]. [CommunicationHTTP/SendNotifyPendencySuccess] Response: {response.ToString()}", "");
                return false;
            }
        }
        catch (Exception ex)
        {
            utils.LogError(ex, $"SendNotifyDeviceStatus -> Erro ao fazer requisição HTTP. [device/status]","");
            new Utils().LogError($"Não foi possível enviar [device/status] -> O serviço será reiniciado", "");
            Environment.Exit(1);
            return false;
        }
    }

    /// <summary>
    /// Builds the full payload as key/value pairs, with maxFotos arriving as maxFaces and maxUser
    /// as maxUsuarios. SendNotifyDeviceStatus calls this only when statusDevice is true, so the
    /// Status entry it produces is "[ONLINE]". The key strings, including the trailing space in
    /// "Firmware ", go out exactly as written. A null firmware throws at firmware.ToString(), which
    /// the caller's catch turns into process exit, while a null serial is simply serialized as
    /// null.
    /// </summary>
    private static DeviceStatus Online(int pendencyId, int deviceId, string numeroSerie, bool statusDevice, int maxFaces, int maxUsuarios,  string firmware)
    {
        var statusPendencia = new DeviceStatus();

        statusPendencia.pendencyId = pendencyId;
        statusPendencia.managerDeviceId = deviceId;

        statusPendencia.status = new[]
        {
            new Status
            {
                key = "Status",
                value = statusDevice ? "[ONLINE]" : "[OFFLINE]"
            },
            new Status
            {
                 key = "Numero serial",
                 value = numeroSerie
            },
            new Status
            {
                key = "Firmware ",
                value = firmware.ToString()
            },
            new Status
            {
                key = "Capacidade de usuarios",
                value = maxUsuarios.ToString()
            },
            new Status
            {
                key = "Capacidade de Fotos",
                value = maxFaces.ToString()
            },
        };

        return statusPendencia;
    }

    /// <summary>
    /// Sends only the Status entry, so serial, firmware and capacities are left out rather than
    /// sent empty.
    /// </summary>
    private static DeviceStatus Offline(int pendencyId, int deviceId)
    {
        var statusPendencia = new DeviceStatus();

        statusPendencia.pendencyId = pendencyId;
        statusPendencia.managerDeviceId = deviceId;

        statusPendencia.status = new[]
        {
            new Status
            {
                key = "Status",
                value = "[OFFLINE]"
            }
        };

        return statusPendencia;
    }

    /// <summary>
    /// Asks the server whether a card may pass by posting the request to "device/accessrequest",
    /// and returns its RespostaAcesso. It returns null on a non-success status and exits on
    /// exceptions.
    /// </summary>
    public async Task<RespostaAcesso?> SolicitarAcesso(RequisicaoAcesso solicitacao)
    {
        RespostaAcesso resposta = new();
        try
        {
            resposta.accessType = "SEM_RESPOSTA";
            var endpoint = $"device/accessrequest";
            var json = JsonSerializer.Serialize(solicitacao);
            var content = new StringContent(json, Encoding.UTF8, "application/json");
            var request = CreateRequest(HttpMethod.Post, endpoint, content);

            var response = await httpClient.SendAsync(request).ConfigureAwait(false);
            if (response.IsSuccessStatusCode)
            {
                var responseContentString = await response.Content.ReadAsStringAsync();
                // A body that is the JSON literal null deserializes to null, and reading
                // accessType on the next line then throws. An empty body makes Deserialize throw
                // JsonException. Both cases end in process exit.
                resposta = JsonSerializer.Deserialize<RespostaAcesso>(responseContentString);                
                utils.LogSenior($"[RESPOSTA DE ACESSO] [{resposta.accessType}] Cartao solicitado: {solicitacao.CardId}{(responseContentString != "" ? " - " + responseContentString : "")}","");                                
                return resposta;                 
            }
            else
            {
                utils.LogError($"device/accessrequest] Response: {response.ToString()}","");                                
                return null;                 
            }
        }
        catch (Exception ex)
        {
            utils.LogError(ex, $"Erro ao fazer requisição HTTP. [device/accessrequest]","");
            new Utils().LogError($"Não foi possível enviar [device/accessrequest] -> O serviço será reiniciado", "");
            Environment.Exit(1);
            return null;
        }
    }

    /// <summary>
    /// Posts a batch of access events to "notify/person/access". Only after the server accepts the
    /// batch does it log each event with its time shifted by that event's offset. A non-success
    /// status is logged without exiting.
    /// </summary>
    public async Task NotificarAcesso(List<NotificarAcesso> notificar)
    {
        try
        {
            string endpoint = $"notify/person/access";
            var json = JsonSerializer.Serialize(notificar);
            var content = new StringContent(json, Encoding.UTF8, "application/json");
            var request = CreateRequest(HttpMethod.Post, endpoint, content);

            HttpResponseMessage response = await httpClient.SendAsync(request).ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
            {
                var responseContentString = await response.Content.ReadAsStringAsync();

                foreach (var item in notificar)
                {
                    // Date must match this exact UTC pattern, and any other form throws
                    // FormatException. Because this runs after a successful POST, the batch has
                    // already been delivered when that exception makes the process exit.
                    DateTime date = DateTime.ParseExact(item.Date, "yyyy-MM-dd'T'HH:mm:ss.fff'Z'", System.Globalization.CultureInfo.InvariantCulture);
                    // TimezoneOffset is in minutes, so -180 moves the parsed time back three
                    // hours.
                    date = date.AddMinutes(item.TimezoneOffset);

                    // ParseExact without styles gives an Unspecified Kind, which the
                    // DateTimeOffset constructor treats as host local time. The "O" string
                    // therefore carries the host machine's offset, not the event's TimezoneOffset.
                    utils.LogSenior($"[NOTIFICACAO DE ACESSO] {{" +
                    $" DeviceId: {item.DeviceId}, AccessType: {item.AccessType}, CardId: {item.CardId}; Status: {item.Status}, TimezoneOffset: {item.TimezoneOffset},  Date_UTC: {item.Date} " +
                    $"}} Registrada no equipamento: {new DateTimeOffset(date).ToString("O")}","");
                }
                utils.LogSenior($"[RESPOSTA] [{endpoint}] [OK]","");                
                return;
            }
            else
            {
                utils.LogError($"Erro na solicitação.[CommunicationHTTP/notify/person/access] Response: {response.ToString()}","");
            }
        }
        catch (Exception ex)
        {
            utils.LogError(ex, $"Erro ao fazer requisição HTTP. [CommunicationHTTP/SendNotifyPendencySuccess]","");
            utils.LogError($"Não foi possível enviar [device] -> O serviço será reiniciado" ,"");
            Environment.Exit(1);
        }
    }

    /// <summary>
    /// Posts one device event, wrapped in an array, to "notify/device/event" using
    /// System.Text.Json, so property names go out exactly as declared on DeviceEvent. The JSON is
    /// written to the console and to the log before sending.
    /// </summary>
    internal async Task NotificarEvento(DeviceEvent evento)
    {
        try
        {
            string endpoint = $"notify/device/event";
            var json = JsonSerializer.Serialize(new[]{ evento });
            Console.WriteLine(json);
            var content = new StringContent(json, Encoding.UTF8, "application/json");
            var request = CreateRequest(HttpMethod.Post, endpoint, content);

            utils.LogSenior($"[ENDPOINT] [{endpoint}] {json}","");
            
            HttpResponseMessage response = await httpClient.SendAsync(request).ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
            {
                utils.LogSenior($"[RESPOSTA] [{endpoint}] [{endpoint}] 200 OK","");
                return;
            }
            else
            {
                // The body is read only on failure so the server's error text appears in the log.
                // The method then returns without exiting.
                var responseContentString = await response.Content.ReadAsStringAsync();
                utils.LogError($"Erro na solicitação [{endpoint}] " +
                    $"Status: {response.StatusCode} " +
                    $"Response: {responseContentString}","");
            }
        }
        catch (Exception ex)
        {
            utils.LogError(ex, $"Erro ao fazer requisição HTTP. [CommunicationHTTP/SendNotifyPendencySuccess]","");
            utils.LogError($"Não foi possível enviar [device] -> O serviço será reiniciado" ,"");
            Environment.Exit(1);
        }
    }
}
