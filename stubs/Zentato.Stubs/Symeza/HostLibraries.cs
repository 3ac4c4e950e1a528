// Stand-in for the host program's libraries (SymeZa): zip helpers over System.IO.Compression, the
// host's scripting runtime (a store of named objects) and the host's repository of library
// values, read here from repositorio.xml in the system folder that the runtime holds:
// <Repositorio><BASE><Item ID="key" versao="1.2" revisao="7" /></BASE></Repositorio>
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;

namespace SymeZa
{
    public static class eZip
    {
        /// <summary>Extracts every entry of the zip into the folder.</summary>
        public static void ExplodirTodoArquivoZIP(string zipFile, string destFolder, bool overwrite, bool keepFolders)
        {
            using (var archive = ZipFile.OpenRead(zipFile))
            {
                foreach (var entry in archive.Entries.Where(e => e.Name.Length > 0))
                {
                    var target = Path.Combine(destFolder, keepFolders ? entry.FullName : entry.Name);
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    entry.ExtractToFile(target, overwrite);
                }
            }
        }
    }

    public static class Zip
    {
        /// <summary>Writes a zip holding the one file under its own name.</summary>
        public static void Compactar(string file, string zipFile)
        {
            using (var archive = ZipFile.Open(zipFile, ZipArchiveMode.Create))
            {
                archive.CreateEntryFromFile(file, Path.GetFileName(file));
            }
        }
    }
}

namespace SymeZa.VSA
{
    public class VSARuntime
    {
        private static readonly VSARuntime Runtime = new VSARuntime();
        private readonly Dictionary<string, object> _objects = new Dictionary<string, object>();

        public static VSARuntime GetRuntime() => Runtime;

        public void SetarObjetoComInstancia(string name, object value) => _objects[name] = value;

        internal object Obter(string name) => _objects.TryGetValue(name, out var value) ? value : null;
    }
}

namespace SymeZa.Repositorio
{
    public enum eLocalizacaoRegistro { BASE }

    public class Repositorio
    {
        private static readonly Repositorio Instance = new Repositorio();

        public static Repositorio GetRepositorio() => Instance;

        /// <summary>The value named on the key's item in the system folder's repository, or null.</summary>
        public object ObterValor(eLocalizacaoRegistro location, string key, string name)
        {
            var systemFolder = VSA.VSARuntime.GetRuntime().Obter("PastaSistema") as string;
            var file = systemFolder == null ? null : Path.Combine(systemFolder, "repositorio.xml");
            if (file == null || !File.Exists(file))
                return null;
            var item = XElement.Load(file).Elements(location.ToString()).Elements("Item")
                .FirstOrDefault(i => (string)i.Attribute("ID") == key);
            return (string)item?.Attribute(name);
        }
    }
}
