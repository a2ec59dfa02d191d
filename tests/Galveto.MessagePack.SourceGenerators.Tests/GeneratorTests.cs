using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Xunit;

namespace Galveto.MessagePack.SourceGenerators.Tests;

public class GeneratorTests
{
    private const string AttributeSource = """
        namespace Galveto.MessagePack
        {
            [System.Flags]
            public enum MessagePackUnitType { Read = 1, Write = 2 }

            [System.AttributeUsage(System.AttributeTargets.Class | System.AttributeTargets.Struct, AllowMultiple = true)]
            public sealed class MessagePackGeneratedAttribute<T>(MessagePackUnitType unitType) : System.Attribute;
        }
        """;

    internal static (GeneratorDriver Driver, CSharpCompilation Compilation) Run(string source, GeneratorDriver? driver = null, CSharpCompilation? compilation = null)
    {
        compilation ??= CSharpCompilation.Create(
            "Sample",
            [CSharpSyntaxTree.ParseText(AttributeSource), CSharpSyntaxTree.ParseText(source)],
            [MetadataReference.CreateFromFile(typeof(object).Assembly.Location)],
            new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));
        driver ??= CSharpGeneratorDriver.Create(
            [new Generator().AsSourceGenerator()],
            driverOptions: new GeneratorDriverOptions(IncrementalGeneratorOutputKind.None, trackIncrementalGeneratorSteps: true));
        return (driver.RunGenerators(compilation), compilation);
    }

    [Fact]
    public void EmitsReadAndWriteForTheTargetAndWhatItReaches()
    {
        var (driver, _) = Run("""
            using Galveto.MessagePack;

            public class Item
            {
                public int Count { get; set; }
            }

            [MessagePackGenerated<Item>(MessagePackUnitType.Read | MessagePackUnitType.Write)]
            public partial class Serializers;
            """);

        var result = driver.GetRunResult().Results.Single();
        Assert.Null(result.Exception);
        var text = Assert.Single(result.GeneratedSources).SourceText.ToString();
        Assert.Contains("public static void Read(ref global::Galveto.MessagePack.MessagePackBinaryReader reader, out global::Item value)", text);
        Assert.Contains("public static void Read(ref global::Galveto.MessagePack.MessagePackBinaryReader reader, out int value)", text);
        Assert.Contains("public static void Write(global::Item value, ref global::Galveto.MessagePack.MessagePackBinaryWriter writer)", text);
        Assert.Contains("public static void Write(int value, ref global::Galveto.MessagePack.MessagePackBinaryWriter writer)", text);
    }
}
