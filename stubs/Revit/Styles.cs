// Stand-in for Autodesk Revit's API: the document's categories (Settings.Categories), the line styles
// (subcategories of 线) with their colors, and their graphics styles. Plain: only what the add-in calls.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class Color
    {
        public Color(byte red, byte green, byte blue) { Red = red; Green = green; Blue = blue; }
        public byte Red { get; }
        public byte Green { get; }
        public byte Blue { get; }
    }

    public enum GraphicsStyleType { Projection, Cut }

    public partial class Document
    {
        public Settings Settings => new Settings(this);
    }

    public class Settings
    {
        internal Settings(Document document) { Categories = new Categories(document); }
        public Categories Categories { get; }
    }

    /// <summary>A subcategory is kept as its graphics style, an element of the document.</summary>
    public class Categories
    {
        private readonly Document doc;
        internal Categories(Document document) { doc = document; }
        public Category get_Item(BuiltInCategory category) => new Category(category) { Doc = doc };
        public Category NewSubcategory(Category parentCategory, string name)
        {
            doc.RequireTransaction();
            if (parentCategory.SubCategories.Contains(name)) throw new Autodesk.Revit.Exceptions.ArgumentException("子类别已存在: " + name);
            GraphicsStyle style = doc.AddElement(new GraphicsStyle());
            style.InitName(name);
            style.GraphicsStyleCategory = new Category(style.Id, name) { Parent = parentCategory, Doc = doc, Style = style };
            return style.GraphicsStyleCategory;
        }
    }

    public partial class Category
    {
        internal Document Doc;
        internal GraphicsStyle Style;
        public Color LineColor { get; set; }
        public CategoryNameMap SubCategories => new CategoryNameMap(Doc == null ? new List<Category>() :
            new FilteredElementCollector(Doc).OfClass(typeof(GraphicsStyle)).Select(g => ((GraphicsStyle)g).GraphicsStyleCategory).Where(c => c?.Parent?.Id == Id).ToList());
        public GraphicsStyle GetGraphicsStyle(GraphicsStyleType type) => type == GraphicsStyleType.Projection ? Style : null;
    }

    public class CategoryNameMap
    {
        private readonly List<Category> items;
        internal CategoryNameMap(List<Category> categories) { items = categories; }
        public bool Contains(string key) => items.Any(c => c.Name == key);
        public Category get_Item(string key) => items.First(c => c.Name == key);
    }
}
