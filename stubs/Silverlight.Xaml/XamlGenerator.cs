// Stand-in for Silverlight's XAML build step: for each XAML file of the app, the x:Name fields
// and InitializeComponent(), which loads the embedded XAML and finds each named element.
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Microsoft.CodeAnalysis;

namespace Silverlight.Xaml
{
    [Generator]
    public class XamlGenerator : IIncrementalGenerator
    {
        static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";

        public void Initialize(IncrementalGeneratorInitializationContext context)
        {
            var files = context.AdditionalTextsProvider.Where(f => f.Path.EndsWith(".xaml"))
                .Combine(context.CompilationProvider.Select((c, _) => c.AssemblyName));
            context.RegisterSourceOutput(files, (output, pair) =>
            {
                XElement root = XElement.Parse(pair.Left.GetText().ToString());
                string strClass = root.Attribute(X + "Class").Value;
                string strFile = Path.GetFileName(pair.Left.Path);
                var named = root.Descendants().Where(e => e.Attribute(X + "Name") != null)
                    .Select(e => (Type: e.Name.LocalName, Name: e.Attribute(X + "Name").Value)).ToList();
                int dot = strClass.LastIndexOf('.');
                var sb = new StringBuilder("using System.Windows.Controls;\nusing System.Windows.Shapes;\n\n");
                sb.Append($"namespace {strClass.Substring(0, dot)}\n{{\n    partial class {strClass.Substring(dot + 1)}\n    {{\n");
                foreach (var e in named)
                    sb.Append($"        internal {e.Type} {e.Name};\n");
                // Silverlight's generated InitializeComponent returns at once on a second call
                // through a _contentLoaded flag; this one has no such check and loads the XAML
                // again on each call.
                sb.Append("        public void InitializeComponent()\n        {\n");
                sb.Append($"            System.Windows.Application.LoadComponent(this, new System.Uri(\"/{pair.Right};component/{strFile}\", System.UriKind.Relative));\n");
                foreach (var e in named)
                    sb.Append($"            {e.Name} = ({e.Type})FindName(\"{e.Name}\");\n");
                sb.Append("        }\n    }\n}\n");
                output.AddSource(strFile + ".g.cs", sb.ToString());
            });
        }
    }
}
