// Stand-in for the Windows registry (Microsoft.Win32.Registry), compiled into the libraries only
// when they are not built on Windows, where .NET's registry throws PlatformNotSupportedException.
// Keys and values live in one JSON file named by the environment variable DRIVERFACE_REGISTRY:
// an object whose members are full key paths, each holding that key's values. The file is read
// and written on every call, so every copy of this class in a process sees the same settings.
using System.Text.Json;

namespace Microsoft.Win32
{
    internal enum RegistryValueKind
    {
        String = 1,
        DWord = 4,
    }

    internal static class Registry
    {
        public static readonly RegistryKey LocalMachine = new RegistryKey("HKEY_LOCAL_MACHINE");

        /// <summary>
        /// Null when the key is missing; the default when the key exists without the value.
        /// </summary>
        public static object? GetValue(string keyName, string? valueName, object? defaultValue)
        {
            var chaves = Arquivo.Ler();
            var caminho = Arquivo.Normalizar(keyName);
            return Arquivo.Existe(chaves, caminho) ? Arquivo.Valor(chaves, caminho, valueName, defaultValue) : null;
        }

        public static void SetValue(string keyName, string? valueName, object value, RegistryValueKind valueKind)
        {
            new RegistryKey(Arquivo.Normalizar(keyName)).SetValue(valueName, value, valueKind);
        }
    }

    internal sealed class RegistryKey : IDisposable
    {
        private readonly string caminho;

        internal RegistryKey(string caminho)
        {
            this.caminho = caminho;
        }

        public RegistryKey? OpenSubKey(string name) => OpenSubKey(name, false);

        public RegistryKey? OpenSubKey(string name, bool writable)
        {
            var sub = Arquivo.Normalizar(caminho + "\\" + name);
            return Arquivo.Existe(Arquivo.Ler(), sub) ? new RegistryKey(sub) : null;
        }

        public RegistryKey CreateSubKey(string name, bool writable)
        {
            var sub = Arquivo.Normalizar(caminho + "\\" + name);
            var chaves = Arquivo.Ler();
            if (!chaves.ContainsKey(sub))
            {
                chaves[sub] = Arquivo.NovosValores();
                Arquivo.Gravar(chaves);
            }
            return new RegistryKey(sub);
        }

        public object? GetValue(string? name) => GetValue(name, null);

        public object? GetValue(string? name, object? defaultValue) => Arquivo.Valor(Arquivo.Ler(), caminho, name, defaultValue);

        public void SetValue(string? name, object value, RegistryValueKind valueKind)
        {
            var chaves = Arquivo.Ler();
            if (!chaves.TryGetValue(caminho, out var valores))
                chaves[caminho] = valores = Arquivo.NovosValores();
            valores[name ?? ""] = valueKind == RegistryValueKind.DWord
                ? JsonSerializer.SerializeToElement(Convert.ToInt32(value))
                : JsonSerializer.SerializeToElement(value.ToString());
            Arquivo.Gravar(chaves);
        }

        public void Dispose()
        {
        }
    }

    internal static class Arquivo
    {
        private static readonly object trava = new object();

        private static string Caminho => Environment.GetEnvironmentVariable("DRIVERFACE_REGISTRY")
            ?? throw new InvalidOperationException("DRIVERFACE_REGISTRY não aponta para o arquivo do registro.");

        internal static string Normalizar(string chave) => chave.TrimEnd('\\');

        internal static Dictionary<string, JsonElement> NovosValores() => new(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// A key exists when it is a hive or when it, or a key below it, is in the file.
        /// </summary>
        internal static bool Existe(Dictionary<string, Dictionary<string, JsonElement>> chaves, string caminho)
        {
            return !caminho.Contains('\\') || chaves.Keys.Any(k => k.Equals(caminho, StringComparison.OrdinalIgnoreCase)
                || k.StartsWith(caminho + "\\", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// A DWord comes back as an int, a String as a string; the default when the value is missing.
        /// </summary>
        internal static object? Valor(Dictionary<string, Dictionary<string, JsonElement>> chaves, string caminho, string? nome, object? padrao)
        {
            if (!chaves.TryGetValue(caminho, out var valores) || !valores.TryGetValue(nome ?? "", out var valor))
                return padrao;
            return valor.ValueKind == JsonValueKind.Number ? valor.GetInt32() : valor.ToString();
        }

        internal static Dictionary<string, Dictionary<string, JsonElement>> Ler()
        {
            lock (trava)
            {
                var chaves = new Dictionary<string, Dictionary<string, JsonElement>>(StringComparer.OrdinalIgnoreCase);
                if (!File.Exists(Caminho))
                    return chaves;
                var lidas = JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, JsonElement>>>(File.ReadAllText(Caminho));
                foreach (var chave in lidas ?? new())
                {
                    var valores = NovosValores();
                    foreach (var valor in chave.Value)
                        valores[valor.Key] = valor.Value;
                    chaves[Normalizar(chave.Key)] = valores;
                }
                return chaves;
            }
        }

        internal static void Gravar(Dictionary<string, Dictionary<string, JsonElement>> chaves)
        {
            lock (trava)
            {
                File.WriteAllText(Caminho, JsonSerializer.Serialize(chaves, new JsonSerializerOptions { WriteIndented = true }));
            }
        }
    }
}
