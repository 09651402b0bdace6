// Stand-in for one face reader: dotnet run --project stubs/reader -- [PORT] [SERIAL]
// Standard input: "card NUMBER [SECONDS_AGO]" sends a card record, "door EVENT" a door event
// (5 the door opened, 0 it closed), "quit" drops the connection.
using LeitorStub;

int porta = args.Length > 0 ? int.Parse(args[0]) : 7792;
string serial = args.Length > 1 ? args[1] : "FACE0001";
var leitor = await Leitor.Conectar(porta, serial);
string? linha;
while ((linha = Console.ReadLine()) != null && linha.Trim() != "quit")
{
    var partes = linha.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (partes.Length >= 2 && partes[0] == "card")
        await leitor.EnviarCartao(long.Parse(partes[1]), partes.Length > 2 ? int.Parse(partes[2]) : 0);
    else if (partes.Length == 2 && partes[0] == "door")
        await leitor.EnviarPorta(int.Parse(partes[1]));
    else
        Console.WriteLine("card NUMBER [SECONDS_AGO] | door EVENT | quit");
}
await leitor.Fechar();
