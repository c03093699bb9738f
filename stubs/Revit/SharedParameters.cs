// Stand-in for Autodesk Revit's API: the shared parameter file (Application.SharedParametersFilename,
// OpenSharedParameterFile) with its groups and definitions. Plain: the file must exist, as Revit asks, but
// its definitions are kept in memory by the application (no file format is read or written).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.ApplicationServices
{
    public partial class Application
    {
        private readonly Dictionary<string, DefinitionFile> sharedParameterFiles = new Dictionary<string, DefinitionFile>();

        public string SharedParametersFilename { get; set; } = "";

        /// <summary>The file named by SharedParametersFilename; null when there is none.</summary>
        public DefinitionFile OpenSharedParameterFile()
        {
            if (string.IsNullOrEmpty(SharedParametersFilename) || !File.Exists(LocalPath(SharedParametersFilename))) return null;
            string key = Path.GetFullPath(LocalPath(SharedParametersFilename));
            if (!sharedParameterFiles.TryGetValue(key, out DefinitionFile file)) sharedParameterFiles[key] = file = new DefinitionFile();
            return file;
        }
    }
}

namespace Autodesk.Revit.DB
{
    public enum ParameterType { Text }

    public class ExternalDefinitionCreationOptions
    {
        public ExternalDefinitionCreationOptions(string name, ParameterType type) { Name = name; Type = type; }
        public string Name { get; }
        public ParameterType Type { get; }
    }

    public class DefinitionFile
    {
        internal DefinitionFile() { }
        public DefinitionGroups Groups { get; } = new DefinitionGroups();
    }

    public class DefinitionGroups
    {
        private readonly List<DefinitionGroup> items = new List<DefinitionGroup>();
        public DefinitionGroup get_Item(string name) => items.FirstOrDefault(g => g.Name == name);
        public DefinitionGroup Create(string name)
        {
            if (get_Item(name) != null) throw new Autodesk.Revit.Exceptions.ArgumentException("参数组已存在: " + name);
            DefinitionGroup group = new DefinitionGroup(name);
            items.Add(group);
            return group;
        }
    }

    public class DefinitionGroup
    {
        internal DefinitionGroup(string name) { Name = name; }
        public string Name { get; }
        public Definitions Definitions { get; } = new Definitions();
    }

    public class Definitions
    {
        private readonly List<ExternalDefinition> items = new List<ExternalDefinition>();
        public Definition get_Item(string name) => items.FirstOrDefault(d => d.Name == name);
        public Definition Create(ExternalDefinitionCreationOptions options)
        {
            if (get_Item(options.Name) != null) throw new Autodesk.Revit.Exceptions.ArgumentException("参数已存在: " + options.Name);
            //Text(文字)参数存为字符串
            ExternalDefinition definition = new ExternalDefinition(options.Name, options.Type == ParameterType.Text ? StorageType.String : StorageType.None);
            items.Add(definition);
            return definition;
        }
    }
}
