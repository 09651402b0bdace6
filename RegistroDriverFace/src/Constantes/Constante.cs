/*
 * Holds string defaults: the reader port, the two project key names, and the address, port,
 * partner key and HTTPS/WSS endpoints of the remote service.
 */
namespace RegistroDriverFace.Constantes
{
    class Constante
    {
        internal const string PORTA_LEITOR = "7792";

        //Chave RondaXT
        internal const string CHAVE_RONDA_XT = "RondaXT";

        //Chave Ronda X
        internal const string CHAVE_RONDA_X = "RondaX";

        //Senior
        internal const string IP_SENIOR = "127.0.0.1";
        /// <summary>
        /// Ports are strings here, but Porta takes an int, so they must be parsed first.
        /// </summary>
        internal const string PORTA_SENIOR = "8088";
        internal const string PARTNER_KEY = "<PARTNER_KEY>";
        internal const string URL_DB_SENIOR = "https://sam-api.senior.com.br/sdk/v1/";
        internal const string URL_WEB_SOCKET = "wss://sam-api.senior.com.br/websocket/pendency";

    }
}
