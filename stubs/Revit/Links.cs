// Stand-in for Autodesk Revit's API: the application, its events, and links to other files. It reads no
// file format: what a linked DWG or .rvt holds, and a family file's parameters, are given to the
// Application by its caller (a test or the host).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit.DB
{
    /// <summary>Stand-in: what a DWG file holds, line by line with its layer.</summary>
    public class CadFile
    {
        internal readonly List<(string Layer, Curve Curve)> Lines = new List<(string, Curve)>();
        public CadFile Add(string layer, Curve curve) { Lines.Add((layer, curve)); return this; }
    }

    public class DWGImportOptions
    {
        public bool AutoCorrectAlmostVHLines { get; set; }
    }

    public class ModelPath
    {
        internal ModelPath(string path) { Path = path; }
        internal string Path { get; }
    }

    public static class ModelPathUtils
    {
        public static ModelPath ConvertUserVisiblePathToModelPath(string strPath) => new ModelPath(strPath);
        public static string ConvertModelPathToUserVisiblePath(ModelPath path) => path.Path;
    }

    public class ExternalFileReference
    {
        private readonly string path;
        internal ExternalFileReference(string path) { this.path = path; }
        public ModelPath GetAbsolutePath() => new ModelPath(path);
        public ModelPath GetPath() => new ModelPath(path);
    }

    public class CADLinkType : ElementType
    {
        private readonly string path;
        public CADLinkType(string path) { this.path = path; }
        public ExternalFileReference GetExternalFileReference() => new ExternalFileReference(path);
    }

    public class ImportInstance : Element, IViewSpecific
    {
        private readonly CadFile file;
        private Transform transform = Transform.Identity;
        internal readonly Dictionary<string, ElementId> LayerStyles = new Dictionary<string, ElementId>();
        /// <summary>
        /// The almost-vertical or horizontal option is dropped and the DWG's lines come in as
        /// given, while Revit's import straightens lines close to those directions.
        /// </summary>
        internal ImportInstance(CadFile file, bool correctAlmostVH) { this.file = file; }
        public ElementId ViewId { get; set; } = ElementId.InvalidElementId;
        public Transform GetTransform() => transform;
        internal void Move(XYZ v)
        {
            Transform old = transform;
            Document.Record(this, () => transform = old);
            transform = Transform.CreateTranslation(v).Multiply(transform);
        }
        /// <summary>
        /// Options are not read, so the same geometry comes back for any view or reference setting,
        /// unlike Revit.
        /// </summary>
        public override GeometryElement get_Geometry(Options options)
        {
            List<GeometryObject> lines = new List<GeometryObject>();
            foreach (var l in file.Lines)
            {
                Curve c = l.Curve.CreateTransformed(Transform.Identity);
                c.GraphicsStyleId = LayerStyles[l.Layer];
                lines.Add(c);
            }
            return new GeometryElement(new GeometryObject[] { new GeometryInstance(transform, new GeometryElement(lines)) });
        }
    }

    public class RevitLinkOptions
    {
        public RevitLinkOptions(bool relative) { Relative = relative; }
        public bool Relative { get; }
    }

    public class WorksetConfiguration { }

    public class LinkLoadResult
    {
        internal LinkLoadResult(ElementId id) { ElementId = id; }
        public ElementId ElementId { get; }
    }

    public class RevitLinkType : ElementType
    {
        private string path;
        internal Document LinkDocument;
        private RevitLinkType(string path) { this.path = path; Category = new Category(BuiltInCategory.OST_RvtLinks); }
        public ExternalFileReference GetExternalFileReference() => new ExternalFileReference(path);
        public static LinkLoadResult Create(Document document, ModelPath path, RevitLinkOptions options)
        {
            document.RequireTransaction();
            RevitLinkType type = document.AddElement(new RevitLinkType(path.Path));
            type.InitName(System.IO.Path.GetFileName(document.Application.LocalPath(path.Path)));
            type.Load(document);
            return new LinkLoadResult(type.Id);
        }
        /// <summary>Reloads the link from the path: the linked document is what the caller gave for it now.</summary>
        public LinkLoadResult LoadFrom(ModelPath path, WorksetConfiguration config)
        {
            this.path = path.Path;
            Load(Document);
            return new LinkLoadResult(Id);
        }
        private void Load(Document host)
        {
            // Revit reads the .rvt from disk; here the linked Document must have been given with
            // SetLinkedFile under the same path, or ArgumentException follows.
            Document linked = host.Application.FindLinkedFile(path) as Document;
            if (linked == null) throw new Autodesk.Revit.Exceptions.ArgumentException("无法载入链接: " + path);
            if (LinkDocument != null) host.Application.Documents.Remove(LinkDocument);
            linked.IsLinked = true;
            LinkDocument = linked;
            host.Application.Documents.Insert(linked);
        }
    }

    public class RevitLinkInstance : Element
    {
        private Transform transform = Transform.Identity;
        public RevitLinkInstance() { Category = new Category(BuiltInCategory.OST_RvtLinks); }
        public Transform GetTransform() => transform;
        public Document GetLinkDocument() => (Document.GetElement(GetTypeId()) as RevitLinkType)?.LinkDocument;
        /// <summary>Stand-in only: places the link, as the user would after loading it.</summary>
        public void Place(Transform t) { transform = t; }
        public static RevitLinkInstance Create(Document document, ElementId revitLinkTypeId)
        {
            document.RequireTransaction();
            RevitLinkInstance inst = document.AddElement(new RevitLinkInstance { TypeId = revitLinkTypeId });
            inst.InitName(document.GetElement(revitLinkTypeId).Name);
            return inst;
        }
    }
}

namespace Autodesk.Revit.DB.Events
{
    public class DocumentChangedEventArgs : EventArgs
    {
        private readonly Document doc;
        private readonly List<ElementId> added, modified, deleted;
        internal DocumentChangedEventArgs(Document doc, IEnumerable<ElementId> added, IEnumerable<ElementId> modified, IEnumerable<ElementId> deleted)
        {
            this.doc = doc; this.added = added.ToList(); this.modified = modified.ToList(); this.deleted = deleted.ToList();
        }
        public Document GetDocument() => doc;
        public ICollection<ElementId> GetAddedElementIds() => added;
        public ICollection<ElementId> GetModifiedElementIds() => modified;
        public ICollection<ElementId> GetDeletedElementIds() => deleted;
    }
}

namespace Autodesk.Revit.ApplicationServices
{
    public class DocumentSet : IEnumerable
    {
        private readonly List<Document> items = new List<Document>();
        public void Insert(Document doc) { if (!items.Contains(doc)) items.Add(doc); }
        internal void Remove(Document doc) { items.Remove(doc); }
        public int Size => items.Count;
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public partial class Application
    {
        private readonly Dictionary<string, object> linkedFiles = new Dictionary<string, object>();
        private readonly Dictionary<string, Dictionary<string, StorageType>> familyParameters = new Dictionary<string, Dictionary<string, StorageType>>();

        public DocumentSet Documents { get; } = new DocumentSet();

        /// <summary>
        /// A new project as the Chinese structural template makes it: a level with its structural plan, the {三维}
        /// view, the standard types, and the template's 子规程 parameter on views. It reads no template file.
        /// </summary>
        public Document NewProjectDocument(string templateFileName)
        {
            Document doc = new Document(this, "项目1");
            foreach (var t in new[] { (ViewFamily.FloorPlan, "楼层平面"), (ViewFamily.StructuralPlan, "结构平面"), (ViewFamily.ThreeDimensional, "三维视图") })
                doc.AddElement(new ViewFamilyType(t.Item1)).InitName(t.Item2);
            doc.AddElement(new GridType()).InitName("6.5mm 编号");
            doc.AddElement(new WallType(200 / 304.8)).InitName("常规 - 200mm");
            doc.AddElement(new FloorType()).InitName("常规 - 150mm");
            doc.AddElement(new TextNoteType()).InitName("3.5mm 常规仿宋");
            CategorySet views = new CategorySet();
            views.Insert(new Category(BuiltInCategory.OST_Views));
            doc.ParameterBindings.Insert(new ExternalDefinition("子规程", StorageType.String), new InstanceBinding(views));
            Level level = doc.AddElement(new Level());
            level.InitName("标高 1");
            ViewPlan plan = doc.AddElement(new ViewPlan(ViewType.EngineeringPlan, level.Id));
            plan.InitName("标高 1");
            doc.AddElement(new View3D()).InitName("{三维}");
            doc.ActiveView = plan;
            Documents.Insert(doc);
            return doc;
        }
        public event EventHandler<DocumentChangedEventArgs> DocumentChanged;
        internal void RaiseDocumentChanged(Document doc, IEnumerable<ElementId> added, IEnumerable<ElementId> modified, IEnumerable<ElementId> deleted)
        {
            DocumentChanged?.Invoke(this, new DocumentChangedEventArgs(doc, added, modified, deleted));
        }

        /// <summary>Revit is a Windows program: a path it is given may use '\'. This is where it stands here.</summary>
        public string LocalPath(string path) => path.Replace('\\', System.IO.Path.DirectorySeparatorChar).Replace('/', System.IO.Path.DirectorySeparatorChar);

        /// <summary>Stand-in only: what the .rvt (a Document) or the .dwg (a CadFile) at this path holds.</summary>
        public void SetLinkedFile(string path, object content) { linkedFiles[LocalPath(path)] = content; }
        internal object FindLinkedFile(string path) => linkedFiles.TryGetValue(LocalPath(path), out object o) ? o : null;

        /// <summary>Stand-in only: the instance parameters that the family file of this name defines.</summary>
        public void SetFamilyParameter(string familyName, string parameterName, StorageType storageType)
        {
            if (!familyParameters.TryGetValue(familyName, out var ps)) familyParameters[familyName] = ps = new Dictionary<string, StorageType>();
            ps[parameterName] = storageType;
        }
        internal IDictionary<string, StorageType> FamilyParameters(string familyName) =>
            familyName != null && familyParameters.TryGetValue(familyName, out var ps) ? ps : new Dictionary<string, StorageType>();
    }
}
