// Stand-in for Autodesk Revit's API (RevitAPI.dll): a plain in-memory model of documents, elements,
// parameters, transactions (roll back undoes), collectors, filters and updaters. Not Revit: it keeps
// only what the add-in's files call, and what a test or host needs to set a document up.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Manual, ReadOnly }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode) { Mode = mode; }
        public TransactionMode Mode { get; }
    }
}

namespace Autodesk.Revit.Exceptions
{
    public class OperationCanceledException : System.OperationCanceledException
    {
        public OperationCanceledException(string message) : base(message) { }
    }
    public class ModificationOutsideTransactionException : System.InvalidOperationException
    {
        public ModificationOutsideTransactionException() : base("修改文档需要打开的事务。") { }
    }
}

namespace Autodesk.Revit.DB
{
    public class ElementId : IEquatable<ElementId>
    {
        public ElementId(int id) { IntegerValue = id; }
        public ElementId(BuiltInCategory category) { IntegerValue = (int)category; }
        public int IntegerValue { get; }
        public static ElementId InvalidElementId => new ElementId(-1);
        public bool Equals(ElementId other) => !(other is null) && other.IntegerValue == IntegerValue;
        public override bool Equals(object obj) => Equals(obj as ElementId);
        public override int GetHashCode() => IntegerValue;
        public override string ToString() => IntegerValue.ToString();
        public static bool operator ==(ElementId a, ElementId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ElementId a, ElementId b) => !(a == b);
    }

    public enum StorageType { None, Integer, Double, String, ElementId }

    public class Definition
    {
        public Definition(string name) { Name = name; }
        public string Name { get; }
    }

    public class Parameter
    {
        private object value;
        public Parameter(Element element, string name, StorageType storageType, object value = null)
        {
            Element = element;
            Definition = new Definition(name);
            StorageType = storageType;
            this.value = value;
        }
        public Element Element { get; }
        public Definition Definition { get; }
        public StorageType StorageType { get; }
        public bool IsReadOnly { get; set; }
        public bool HasValue => value != null;
        internal object Value => value;
        public double AsDouble() => value is double d ? d : value is int i ? i : 0;
        public int AsInteger() => value is int i ? i : 0;
        public string AsString() => value as string;
        public ElementId AsElementId() => value as ElementId ?? ElementId.InvalidElementId;
        /// <summary>
        /// Gives the stored value's ToString, unlike Revit, which formats the value with the
        /// document's units.
        /// </summary>
        public string AsValueString() => value?.ToString();
        public bool Set(double v) => Store(StorageType.Double, v);
        public bool Set(int v) => StorageType == StorageType.Double ? Store(StorageType.Double, (double)v) : Store(StorageType.Integer, v);
        public bool Set(string v) => Store(StorageType.String, v);
        public bool Set(ElementId v) => Store(StorageType.ElementId, v);
        private bool Store(StorageType type, object v)
        {
            if (type != StorageType || IsReadOnly) throw new Autodesk.Revit.Exceptions.InvalidOperationException("参数 " + Definition.Name + " 不能设为该值");
            object old = value;
            Element.Document?.Record(Element, () => value = old);
            value = v;
            return true;
        }
        /// <summary>Stand-in only: sets the value as a template or test sets it, outside any transaction.</summary>
        public void Init(object v) { value = v; }
    }

    public class ParameterSet : IEnumerable
    {
        private readonly List<Parameter> items;
        public ParameterSet(IEnumerable<Parameter> parameters) { items = parameters.ToList(); }
        public int Size => items.Count;
        public bool IsEmpty => items.Count == 0;
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public class ElementSet : IEnumerable
    {
        private readonly List<Element> items = new List<Element>();
        public void Insert(Element e) { items.Add(e); }
        public int Size => items.Count;
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public class Rectangle
    {
        public Rectangle(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public int Left { get; }
        public int Top { get; }
        public int Right { get; }
        public int Bottom { get; }
    }

    public enum BuiltInCategory
    {
        INVALID = -1,
        OST_Walls = -2000011, OST_Floors = -2000032, OST_StructuralColumns = -2001330, OST_StructuralFraming = -2001320,
        OST_StructuralFoundation = -2001300, OST_Levels = -2000240, OST_Grids = -2000220, OST_Views = -2000279,
        OST_Lines = -2000051, OST_DetailComponents = -2002000, OST_RevisionClouds = -2006060, OST_Revisions = -2006070,
        OST_GenericAnnotation = -2000150, OST_AnnotationSymbols = -2000151, OST_TitleBlocks = -2000280,
        OST_BeamTags = -2005013, OST_ColumnTags = -2005014, OST_StructuralFramingTags = -2005015,
        OST_TextNotes = -2000300, OST_Dimensions = -2000260, OST_SpotElevations = -2000263,
        OST_RvtLinks = -2001352, OST_ImportObjectStyles = -2000200, OST_GenericModel = -2000151 - 1000,
    }

    public partial class Category
    {
        private static readonly Dictionary<BuiltInCategory, string> Names = new Dictionary<BuiltInCategory, string>
        {
            { BuiltInCategory.OST_Walls, "墙" }, { BuiltInCategory.OST_Floors, "楼板" },
            { BuiltInCategory.OST_StructuralColumns, "结构柱" }, { BuiltInCategory.OST_StructuralFraming, "结构框架" },
            { BuiltInCategory.OST_StructuralFoundation, "结构基础" }, { BuiltInCategory.OST_Levels, "标高" },
            { BuiltInCategory.OST_Grids, "轴网" }, { BuiltInCategory.OST_Views, "视图" }, { BuiltInCategory.OST_Lines, "线" },
            { BuiltInCategory.OST_DetailComponents, "详图项目" }, { BuiltInCategory.OST_RevisionClouds, "云线批注" },
            { BuiltInCategory.OST_Revisions, "修订" }, { BuiltInCategory.OST_GenericAnnotation, "常规注释" },
            { BuiltInCategory.OST_TitleBlocks, "图框" }, { BuiltInCategory.OST_StructuralFramingTags, "结构框架标记" },
            { BuiltInCategory.OST_TextNotes, "文字注释" }, { BuiltInCategory.OST_Dimensions, "尺寸标注" },
            { BuiltInCategory.OST_SpotElevations, "高程点" }, { BuiltInCategory.OST_RvtLinks, "RVT 链接" },
            { BuiltInCategory.OST_ImportObjectStyles, "导入对象样式" }, { BuiltInCategory.OST_GenericModel, "常规模型" },
        };
        public Category(BuiltInCategory bic) : this(new ElementId(bic), Names.TryGetValue(bic, out string n) ? n : bic.ToString()) { }
        public Category(ElementId id, string name) { Id = id; Name = name; }
        public ElementId Id { get; }
        public string Name { get; }
        public Category Parent { get; set; }
        public static Category GetCategory(Document doc, BuiltInCategory bic) => new Category(bic);
        public override bool Equals(object obj) => obj is Category c && c.Id == Id && c.Name == Name;
        public override int GetHashCode() => Id.GetHashCode();
    }

    public class CategorySet : IEnumerable
    {
        internal readonly List<Category> Items = new List<Category>();
        public bool Insert(Category c) { if (Contains(c)) return false; Items.Add(c); return true; }
        public bool Contains(Category c) => Items.Any(i => i.Id == c.Id);
        public int Size => Items.Count;
        public IEnumerator GetEnumerator() => Items.GetEnumerator();
    }

    public class Element
    {
        private string name;
        private readonly List<Parameter> parameters = new List<Parameter>();
        private readonly Dictionary<string, Parameter> bound = new Dictionary<string, Parameter>();
        private Location location;
        private bool pinned;

        public Element() { }
        public Document Document { get; internal set; }
        public ElementId Id { get; internal set; } = ElementId.InvalidElementId;
        public string UniqueId { get; internal set; }
        public Category Category { get; set; }
        /// <summary>Stand-in: the type (ElementType) of the element, when it has one.</summary>
        public ElementId TypeId { get; set; }
        public ElementId LevelId { get; set; } = ElementId.InvalidElementId;
        /// <summary>Stand-in: the element this one is deleted with (a floor's sketch lines, a family's types).</summary>
        public ElementId OwnerId { get; set; } = ElementId.InvalidElementId;

        public virtual string Name
        {
            get => name;
            set { string old = name; Document?.Record(this, () => name = old); name = value; }
        }
        /// <summary>Stand-in only: names the element without a transaction.</summary>
        public void InitName(string value) { name = value; }

        public Location Location
        {
            get => location;
            set { Location old = location; Document?.Record(this, () => location = old); location = value is LocationCurve lc ? lc.Of(this) : value; }
        }
        public bool Pinned
        {
            get => pinned;
            set { bool old = pinned; Document?.Record(this, () => pinned = old); pinned = value; }
        }

        public ParameterSet Parameters => new ParameterSet(AllParameters());
        public IList<Parameter> GetParameters(string parameterName) => AllParameters().Where(p => p.Definition.Name == parameterName).ToList();
        public Parameter LookupParameter(string parameterName) => GetParameters(parameterName).FirstOrDefault();
        private IEnumerable<Parameter> AllParameters()
        {
            foreach (Parameter p in parameters) yield return p;
            if (Document == null || Category == null) yield break;
            foreach (var binding in Document.ParameterBindings.Bindings)
            {
                if (!binding.Value.Categories.Contains(Category) || binding.Value is TypeBinding != this is ElementType) continue;
                if (!bound.TryGetValue(binding.Key.Name, out Parameter p))
                {
                    p = new Parameter(this, binding.Key.Name, binding.Key.StorageType);
                    bound[binding.Key.Name] = p;
                }
                yield return p;
            }
        }
        /// <summary>Stand-in only: gives the element a parameter, as its family or Revit defines it.</summary>
        public Parameter AddParameter(string parameterName, StorageType storageType, object value = null)
        {
            Parameter p = new Parameter(this, parameterName, storageType, value);
            parameters.Add(p);
            return p;
        }

        public ElementId GetTypeId() => TypeId ?? ElementId.InvalidElementId;
        public virtual GeometryElement get_Geometry(Options options) => new GeometryElement(new GeometryObject[0]);
        public GeometryObject GetGeometryObjectFromReference(Reference reference) => reference.GeometryObject;
        /// <summary>Stand-in: the element is deleted along with the given one.</summary>
        internal virtual bool DependsOn(ElementId id) => OwnerId == id || LevelId == id || (this is IViewSpecific v && v.ViewId == id);

        public static ChangeType GetChangeTypeAny() => ChangeType.Any;
        public static ChangeType GetChangeTypeElementAddition() => ChangeType.Addition;
        public static ChangeType GetChangeTypeElementDeletion() => ChangeType.Deletion;
    }

    public class ElementType : Element
    {
        public string FamilyName { get; set; }
    }

    // ---------------------------------------------------------------- documents and transactions

    public partial class Document
    {
        private readonly Dictionary<int, Element> elements = new Dictionary<int, Element>();
        private int nextId = 1;
        internal Transaction OpenTransaction;

        public Document(Autodesk.Revit.ApplicationServices.Application app, string title)
        {
            Application = app;
            Title = title;
            Create = new Autodesk.Revit.Creation.Document(this);
            ParameterBindings = new BindingMap();
        }
        public Autodesk.Revit.ApplicationServices.Application Application { get; }
        public Autodesk.Revit.Creation.Document Create { get; }
        public BindingMap ParameterBindings { get; }
        public string Title { get; set; }
        /// <summary>Empty until the document is saved to a file.</summary>
        public string PathName { get; set; } = "";
        public bool IsLinked { get; set; }
        public bool IsModifiable => OpenTransaction != null;
        public View ActiveView { get; set; }
        /// <summary>Stand-in: how many times Save wrote the document.</summary>
        public int SaveCount { get; private set; }

        public void Save()
        {
            if (PathName == "") throw new Autodesk.Revit.Exceptions.InvalidOperationException("文档尚未保存到文件。");
            SaveCount++;
        }

        /// <summary>Stand-in only: puts an element into the document, as a template or a test would have it.</summary>
        public T AddElement<T>(T e) where T : Element
        {
            e.Document = this;
            e.Id = new ElementId(nextId++);
            e.UniqueId = Guid.NewGuid().ToString() + "-" + e.Id.IntegerValue.ToString("x8");
            elements[e.Id.IntegerValue] = e;
            if (OpenTransaction != null)
            {
                OpenTransaction.Added.Add(e.Id);
                OpenTransaction.Undo.Add(() => elements.Remove(e.Id.IntegerValue));
            }
            return e;
        }

        public Element GetElement(ElementId id) => id != null && elements.TryGetValue(id.IntegerValue, out Element e) ? e : null;
        public Element GetElement(Reference reference) => GetElement(reference.ElementId);
        public Element GetElement(string uniqueId) => elements.Values.FirstOrDefault(e => e.UniqueId == uniqueId);
        internal IEnumerable<Element> AllElements => elements.Values.OrderBy(e => e.Id.IntegerValue).ToList();

        public ICollection<ElementId> Delete(ElementId id)
        {
            if (GetElement(id) == null) throw new Autodesk.Revit.Exceptions.ArgumentException("元素不存在: " + id);
            RequireTransaction();
            List<ElementId> deleted = new List<ElementId>();
            CollectDependents(id, deleted);
            foreach (ElementId d in deleted)
            {
                Element e = elements[d.IntegerValue];
                elements.Remove(d.IntegerValue);
                OpenTransaction.Deleted.Add(d);
                OpenTransaction.Undo.Add(() => elements[e.Id.IntegerValue] = e);
            }
            return deleted;
        }
        public ICollection<ElementId> Delete(ICollection<ElementId> ids)
        {
            List<ElementId> deleted = new List<ElementId>();
            foreach (ElementId id in ids) if (GetElement(id) != null) deleted.AddRange(Delete(id));
            return deleted;
        }
        private void CollectDependents(ElementId id, List<ElementId> into)
        {
            if (into.Contains(id)) return;
            into.Add(id);
            foreach (Element e in elements.Values.Where(x => x.DependsOn(id)).ToList()) CollectDependents(e.Id, into);
        }

        internal void RequireTransaction()
        {
            if (OpenTransaction == null) throw new Autodesk.Revit.Exceptions.ModificationOutsideTransactionException();
        }
        /// <summary>Records how to undo a change to an element that is in this document.</summary>
        internal void Record(Element e, Action undo)
        {
            if (GetElement(e.Id) != e) return;
            RequireTransaction();
            OpenTransaction.Undo.Add(undo);
            if (!OpenTransaction.Added.Contains(e.Id)) OpenTransaction.Modified.Add(e.Id);
        }

        public bool Link(string file, DWGImportOptions options, View pDBView, out ElementId elementId)
        {
            RequireTransaction();
            CadFile cad = Application.FindLinkedFile(file) as CadFile;
            if (cad == null) throw new Autodesk.Revit.Exceptions.ArgumentException("无法链接文件: " + file);
            CADLinkType type = AddElement(new CADLinkType(file));
            type.InitName(System.IO.Path.GetFileName(Application.LocalPath(file)));
            ImportInstance inst = AddElement(new ImportInstance(cad, options?.AutoCorrectAlmostVHLines ?? false) { TypeId = type.Id, OwnerId = type.Id });
            inst.ViewId = pDBView?.Id ?? ElementId.InvalidElementId;
            inst.Category = new Category(new ElementId(-3000000 - inst.Id.IntegerValue), type.Name);
            foreach (string layer in cad.Lines.Select(l => l.Layer).Distinct())
            {
                GraphicsStyle style = AddElement(new GraphicsStyle { OwnerId = type.Id });
                style.InitName(layer);
                style.GraphicsStyleCategory = new Category(style.Id, layer) { Parent = inst.Category };
                inst.LayerStyles[layer] = style.Id;
            }
            elementId = inst.Id;
            return true;
        }

        public bool LoadFamily(string filename, out Family family)
        {
            RequireTransaction();
            family = null;
            string local = Application.LocalPath(filename);
            if (!System.IO.File.Exists(local)) return false;
            string name = System.IO.Path.GetFileNameWithoutExtension(local);
            if (new FilteredElementCollector(this).OfClass(typeof(Family)).Any(f => f.Name == name)) return false;
            family = AddElement(new Family());
            family.InitName(name);
            FamilySymbol symbol = AddElement(new FamilySymbol { FamilyName = name, OwnerId = family.Id, Category = new Category(BuiltInCategory.OST_DetailComponents) });
            symbol.InitName(name);
            symbol.Family = family;
            family.SymbolIds.Add(symbol.Id);
            return true;
        }
    }

    public enum TransactionStatus { Uninitialized, Started, RolledBack, Committed, Pending, Error, Proceed }

    public class Transaction : IDisposable
    {
        private readonly Document doc;
        private FailureHandlingOptions options = new FailureHandlingOptions();
        internal readonly List<Action> Undo = new List<Action>();
        internal readonly HashSet<ElementId> Added = new HashSet<ElementId>();
        internal readonly HashSet<ElementId> Modified = new HashSet<ElementId>();
        internal readonly HashSet<ElementId> Deleted = new HashSet<ElementId>();

        public Transaction(Document document) { doc = document; }
        public Transaction(Document document, string name) { doc = document; Name = name; }
        public string Name { get; private set; }
        public TransactionStatus Status { get; private set; } = TransactionStatus.Uninitialized;

        public TransactionStatus Start(string name) { Name = name; return Start(); }
        public TransactionStatus Start()
        {
            if (doc.OpenTransaction != null) throw new Autodesk.Revit.Exceptions.InvalidOperationException("已有打开的事务。");
            doc.OpenTransaction = this;
            Status = TransactionStatus.Started;
            return Status;
        }
        public TransactionStatus Commit()
        {
            RequireStarted();
            UpdaterRegistry.Run(doc, Added, Modified);
            options.Preprocessor?.PreprocessFailures(new FailuresAccessor(doc));
            doc.OpenTransaction = null;
            Status = TransactionStatus.Committed;
            doc.Application.RaiseDocumentChanged(doc, Added, Modified, Deleted);
            return Status;
        }
        public TransactionStatus RollBack()
        {
            RequireStarted();
            for (int i = Undo.Count - 1; i >= 0; i--) Undo[i]();
            doc.OpenTransaction = null;
            Status = TransactionStatus.RolledBack;
            return Status;
        }
        private void RequireStarted()
        {
            if (Status != TransactionStatus.Started) throw new Autodesk.Revit.Exceptions.InvalidOperationException("事务未开始。");
        }
        public bool HasStarted() => Status == TransactionStatus.Started;
        public TransactionStatus GetStatus() => Status;
        public FailureHandlingOptions GetFailureHandlingOptions() => options;
        public void SetFailureHandlingOptions(FailureHandlingOptions value) { options = value; }
        public void Dispose()
        {
            if (Status == TransactionStatus.Started) RollBack();
        }
    }

    public class FailureHandlingOptions
    {
        internal IFailuresPreprocessor Preprocessor;
        public bool ClearAfterRollback { get; private set; }
        public FailureHandlingOptions SetFailuresPreprocessor(IFailuresPreprocessor preprocessor) { Preprocessor = preprocessor; return this; }
        public FailureHandlingOptions SetClearAfterRollback(bool clear) { ClearAfterRollback = clear; return this; }
    }

    public interface IFailuresPreprocessor
    {
        FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor);
    }

    public enum FailureProcessingResult { Continue, ProceedWithCommit, ProceedWithRollBack, WaitForUserInput }
    public enum FailureSeverity { None, Warning, Error, DocumentCorruption }

    public class FailureMessageAccessor
    {
        public FailureMessageAccessor(FailureSeverity severity, string text) { Severity = severity; Text = text; }
        private FailureSeverity Severity { get; }
        private string Text { get; }
        public FailureSeverity GetSeverity() => Severity;
        public string GetDescriptionText() => Text;
    }

    /// <summary>The stand-in posts no failures of its own: the list is empty.</summary>
    public class FailuresAccessor
    {
        private readonly List<FailureMessageAccessor> messages = new List<FailureMessageAccessor>();
        public FailuresAccessor(Document doc) { Document = doc; }
        public Document Document { get; }
        public IList<FailureMessageAccessor> GetFailureMessages() => messages;
        public void DeleteWarning(FailureMessageAccessor failure) { messages.Remove(failure); }
        public void DeleteAllWarnings() { messages.RemoveAll(m => m.GetSeverity() == FailureSeverity.Warning); }
        public FailureSeverity GetSeverity() => messages.Count == 0 ? FailureSeverity.None : messages.Max(m => m.GetSeverity());
    }

    // ---------------------------------------------------------------- parameters bound to categories

    public class ExternalDefinition : Definition
    {
        public ExternalDefinition(string name, StorageType storageType) : base(name) { StorageType = storageType; }
        public StorageType StorageType { get; }
    }

    public abstract class ElementBinding
    {
        protected ElementBinding(CategorySet categories) { Categories = categories; }
        public CategorySet Categories { get; }
    }
    public class InstanceBinding : ElementBinding { public InstanceBinding(CategorySet categories) : base(categories) { } }
    public class TypeBinding : ElementBinding { public TypeBinding(CategorySet categories) : base(categories) { } }

    public class BindingMap
    {
        internal readonly Dictionary<ExternalDefinition, ElementBinding> Bindings = new Dictionary<ExternalDefinition, ElementBinding>();
        public bool Contains(Definition key) => Bindings.Keys.Any(k => k.Name == key.Name);
        public bool Insert(Definition key, ElementBinding item)
        {
            if (Contains(key)) return false;
            Bindings[(ExternalDefinition)key] = item;
            return true;
        }
    }

    // ---------------------------------------------------------------- collectors and filters

    public abstract class ElementFilter
    {
        public abstract bool PassesFilter(Element element);
    }

    public class ElementClassFilter : ElementFilter
    {
        private readonly Type type;
        public ElementClassFilter(Type type) { this.type = type; }
        public override bool PassesFilter(Element element) => type.IsInstanceOfType(element);
    }

    public class ElementCategoryFilter : ElementFilter
    {
        private readonly ElementId categoryId;
        public ElementCategoryFilter(BuiltInCategory category) { categoryId = new ElementId(category); }
        public ElementCategoryFilter(ElementId categoryId) { this.categoryId = categoryId; }
        public override bool PassesFilter(Element element) => element.Category != null && element.Category.Id == categoryId;
    }

    public class LogicalAndFilter : ElementFilter
    {
        private readonly ElementFilter a, b;
        public LogicalAndFilter(ElementFilter a, ElementFilter b) { this.a = a; this.b = b; }
        public override bool PassesFilter(Element element) => a.PassesFilter(element) && b.PassesFilter(element);
    }

    public class LogicalOrFilter : ElementFilter
    {
        private readonly ElementFilter a, b;
        public LogicalOrFilter(ElementFilter a, ElementFilter b) { this.a = a; this.b = b; }
        public override bool PassesFilter(Element element) => a.PassesFilter(element) || b.PassesFilter(element);
    }

    public class FamilyInstanceFilter : ElementFilter
    {
        private readonly ElementId symbolId;
        public FamilyInstanceFilter(Document document, ElementId familySymbolId) { symbolId = familySymbolId; }
        public override bool PassesFilter(Element element) => element is FamilyInstance fi && fi.GetTypeId() == symbolId;
    }

    public class FilteredElementCollector : IEnumerable<Element>
    {
        private IEnumerable<Element> items;
        public FilteredElementCollector(Document document) { items = document.AllElements; }
        /// <summary>
        /// Keeps every non-type element that is not drawn in another view, whatever its visibility.
        /// Revit's view collector gives only the elements visible in that view.
        /// </summary>
        public FilteredElementCollector(Document document, ElementId viewId)
        {
            items = document.AllElements.Where(e => !(e is ElementType) && (!(e is IViewSpecific v) || v.ViewId == viewId || v.ViewId == ElementId.InvalidElementId));
        }
        public FilteredElementCollector OfClass(Type type) { items = items.Where(type.IsInstanceOfType).ToList(); return this; }
        public FilteredElementCollector OfCategory(BuiltInCategory category) => WherePasses(new ElementCategoryFilter(category));
        public FilteredElementCollector WherePasses(ElementFilter filter) { items = items.Where(filter.PassesFilter).ToList(); return this; }
        public FilteredElementCollector WhereElementIsNotElementType() { items = items.Where(e => !(e is ElementType)).ToList(); return this; }
        public FilteredElementCollector WhereElementIsElementType() { items = items.Where(e => e is ElementType).ToList(); return this; }
        /// <summary>
        /// This stub lets elements be read with no filter applied. Revit throws when elements are
        /// taken from a collector that has no filter.
        /// </summary>
        public IList<Element> ToElements() => items.ToList();
        public ICollection<ElementId> ToElementIds() => items.Select(e => e.Id).ToList();
        public Element FirstElement() => items.FirstOrDefault();
        public int GetElementCount() => items.Count();
        public IEnumerator<Element> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Stand-in: an element drawn in one view only (detail lines, clouds, CAD links in a view).</summary>
    public interface IViewSpecific
    {
        ElementId ViewId { get; }
    }

    // ---------------------------------------------------------------- updaters

    public enum ChangePriority { Annotations, DetailComponents, FloorsRoofsStructuralWalls, FreeStandingComponents, GridsLevelsReferencePlanes, MEPAccessoriesFittingsSegmentsWires, MEPCalculations, MEPFixtures, MEPSystems, RoomsSpacesZones, Rebar, Structure, Views }

    public class ChangeType
    {
        internal static readonly ChangeType Any = new ChangeType(), Addition = new ChangeType(), Deletion = new ChangeType();
    }

    public class AddInId
    {
        public AddInId(Guid val) { Guid = val; }
        public Guid Guid { get; }
    }

    public class UpdaterId
    {
        public UpdaterId(AddInId addInId, Guid guid) { AddInId = addInId; Guid = guid; }
        public AddInId AddInId { get; }
        public Guid Guid { get; }
    }

    public interface IUpdater
    {
        void Execute(UpdaterData data);
        string GetAdditionalInformation();
        ChangePriority GetChangePriority();
        UpdaterId GetUpdaterId();
        string GetUpdaterName();
    }

    public class UpdaterData
    {
        private readonly Document doc;
        private readonly List<ElementId> added, modified;
        internal UpdaterData(Document doc, List<ElementId> added, List<ElementId> modified) { this.doc = doc; this.added = added; this.modified = modified; }
        public Document GetDocument() => doc;
        public ICollection<ElementId> GetAddedElementIds() => added;
        public ICollection<ElementId> GetModifiedElementIds() => modified;
        /// <summary>
        /// Always empty in this stub, and Run passes no deletions. In Revit, an updater with a
        /// deletion trigger gets the deleted ids here.
        /// </summary>
        public ICollection<ElementId> GetDeletedElementIds() => new List<ElementId>();
    }

    /// <summary>Runs the registered updaters when a transaction commits, on the elements its triggers take.</summary>
    public static class UpdaterRegistry
    {
        private class Trigger { public ElementFilter Filter; public ChangeType Change; }
        private static readonly Dictionary<Guid, IUpdater> updaters = new Dictionary<Guid, IUpdater>();
        private static readonly Dictionary<Guid, List<Trigger>> triggers = new Dictionary<Guid, List<Trigger>>();

        public static void RegisterUpdater(IUpdater updater) { RegisterUpdater(updater, false); }
        public static void RegisterUpdater(IUpdater updater, bool isOptional)
        {
            Guid g = updater.GetUpdaterId().Guid;
            if (updaters.ContainsKey(g)) throw new Autodesk.Revit.Exceptions.ArgumentException("更新程序已注册。");
            updaters[g] = updater;
            triggers[g] = new List<Trigger>();
        }
        public static bool IsUpdaterRegistered(UpdaterId id) => updaters.ContainsKey(id.Guid);
        public static void UnregisterUpdater(UpdaterId id) { updaters.Remove(id.Guid); triggers.Remove(id.Guid); }
        public static void AddTrigger(UpdaterId id, ElementFilter filter, ChangeType change)
        {
            triggers[id.Guid].Add(new Trigger { Filter = filter, Change = change });
        }
        internal static void Run(Document doc, ICollection<ElementId> added, ICollection<ElementId> modified)
        {
            foreach (var u in updaters.ToList())
            {
                List<ElementId> a = Take(doc, u.Key, added, ChangeType.Addition);
                List<ElementId> m = Take(doc, u.Key, modified, ChangeType.Any);
                if (a.Count + m.Count > 0) u.Value.Execute(new UpdaterData(doc, a, m));
            }
        }
        private static List<ElementId> Take(Document doc, Guid g, ICollection<ElementId> ids, ChangeType change)
        {
            return ids.Where(id => doc.GetElement(id) != null && triggers[g].Any(t => t.Change == change && t.Filter.PassesFilter(doc.GetElement(id)))).ToList();
        }
    }

    // ---------------------------------------------------------------- geometry joins

    public static class JoinGeometryUtils
    {
        private static readonly Dictionary<Document, HashSet<(int, int)>> joins = new Dictionary<Document, HashSet<(int, int)>>();
        private static HashSet<(int, int)> Of(Document doc)
        {
            if (!joins.TryGetValue(doc, out var set)) joins[doc] = set = new HashSet<(int, int)>();
            return set;
        }
        private static (int, int) Key(Element a, Element b) => (Math.Min(a.Id.IntegerValue, b.Id.IntegerValue), Math.Max(a.Id.IntegerValue, b.Id.IntegerValue));
        public static void JoinGeometry(Document doc, Element a, Element b)
        {
            doc.RequireTransaction();
            var key = Key(a, b);
            if (!Of(doc).Add(key)) throw new Autodesk.Revit.Exceptions.ArgumentException("图元已连接。");
            doc.OpenTransaction.Undo.Add(() => Of(doc).Remove(key));
        }
        public static void UnjoinGeometry(Document doc, Element a, Element b)
        {
            doc.RequireTransaction();
            var key = Key(a, b);
            if (!Of(doc).Remove(key)) throw new Autodesk.Revit.Exceptions.ArgumentException("图元未连接。");
            doc.OpenTransaction.Undo.Add(() => Of(doc).Add(key));
        }
        public static bool AreElementsJoined(Document doc, Element a, Element b) => Of(doc).Contains(Key(a, b));
        public static ICollection<ElementId> GetJoinedElements(Document doc, Element e)
        {
            int id = e.Id.IntegerValue;
            return Of(doc).Where(k => k.Item1 == id || k.Item2 == id).Select(k => new ElementId(k.Item1 == id ? k.Item2 : k.Item1)).ToList();
        }
    }

    public static class ElementTransformUtils
    {
        public static void MoveElement(Document doc, ElementId id, XYZ translation)
        {
            Element e = doc.GetElement(id);
            if (e is ImportInstance ii) ii.Move(translation);
            else if (e.Location is LocationPoint lp) e.Location = new LocationPoint(lp.Point + translation);
            else if (e.Location is LocationCurve lc) e.Location = new LocationCurve(lc.Curve.CreateTransformed(Transform.CreateTranslation(translation)));
        }
    }
}

namespace Autodesk.Revit.Exceptions
{
    public class InvalidOperationException : System.InvalidOperationException
    {
        public InvalidOperationException(string message) : base(message) { }
    }
    public class ArgumentException : System.ArgumentException
    {
        public ArgumentException(string message) : base(message) { }
    }
}
