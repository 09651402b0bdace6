// Example of the settings library: writes the settings of a local run with GravaRegistro to a
// scratch settings file (the registry stand-in off Windows) and reads them back with
// VerificaRegistro. dotnet run --project examples/RegistroExemplo
using RegistroDriverFace;
using RegistroDriverFace.Entidade;

var arquivo = Path.Combine(Path.GetTempPath(), "registro-exemplo.json");
File.WriteAllText(arquivo, @"{ ""HKEY_LOCAL_MACHINE\\SOFTWARE"": {} }");
Environment.SetEnvironmentVariable("DRIVERFACE_REGISTRY", arquivo);

new AcessaRegistro().GravaRegistro(new RegistroConf
{
    Projeto = 1,
    CaminhoInstalacao = "run",
    LogCaminho = "run/Logs",
    TempoComunicacaoInicial = 3000,
    PortaLeitor = new Porta(7792),
    DriverKey = "driver-local",
    PartnerKey = "partner-local",
    UrlDBSenior = "http://127.0.0.1:7790",
    UrlWebSocket = "ws://127.0.0.1:7790/websocket/pendency",
});

var lido = AcessaRegistro.VerificaRegistro("Brimeno");
Console.WriteLine($"Projeto {lido.Projeto}, porta do leitor {lido.PortaLeitor}, plataforma {lido.UrlDBSenior}, pendências {lido.UrlWebSocket}");
Console.WriteLine(File.ReadAllText(arquivo));
