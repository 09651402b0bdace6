// Stand-in for the access-control platform: dotnet run --project stubs/platform -- PORT [data.json]
using PlataformaStub;

int porta = args.Length > 0 ? int.Parse(args[0]) : 7790;
string dados = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "data.json");
var plataforma = Plataforma.Iniciar(porta, dados);
Console.WriteLine($"Plataforma (stand-in) em http://127.0.0.1:{porta}/ com {dados}");
await plataforma.Aguardar();
