/*
 * Tests the source generator itself rather than its output at run time. Each test compiles a small
 * C# source in memory, together with a copy of the attribute declarations, and runs the generator
 * through a driver that records its incremental steps. The first test looks for the emitted Read
 * and Write signatures of the target and of a type reached through its members. The second runs
 * the generator twice on one compilation and takes the value fed into the "SourceOutput" step. It
 * checks that two separate computations of that value compare and hash equal.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Xunit;

namespace Galveto.MessagePack.SourceGenerators.Tests;

public class GeneratorTests
{
    /// <summary>
    /// The attribute and its enum are declared here as source, so the compilation needs no
    /// reference beyond the assembly of object.
    /// </summary>
    private const string AttributeSource = """
        namespace Galveto.MessagePack
        {
            [System.Flags]
            public enum MessagePackUnitType { Read = 1, Write = 2 }

            [System.AttributeUsage(System.AttributeTargets.Class | System.AttributeTargets.Struct, AllowMultiple = true)]
            public sealed class MessagePackGeneratedAttribute<T>(MessagePackUnitType unitType) : System.Attribute;
        }
        """;

    private static CSharpCompilation Compile(string source) =>
        CSharpCompilation.Create(
            "Sample",
            [CSharpSyntaxTree.ParseText(AttributeSource), CSharpSyntaxTree.ParseText(source)],
            [MetadataReference.CreateFromFile(typeof(object).Assembly.Location)],
            new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));

    /// <summary>
    /// Single assumes exactly one generator result. Step tracking must be on, or TrackedOutputSteps
    /// stays empty and the second test cannot reach the pipeline's values.
    /// </summary>
    private static GeneratorRunResult Run(CSharpCompilation compilation) =>
        CSharpGeneratorDriver.Create(
            [new Generator().AsSourceGenerator()],
            driverOptions: new GeneratorDriverOptions(IncrementalGeneratorOutputKind.None, trackIncrementalGeneratorSteps: true))
        .RunGenerators(compilation)
        .GetRunResult()
        .Results
        .Single();

    [Fact]
    public void EmitsReadAndWriteForTheTargetAndWhatItReaches()
    {
        var result = Run(Compile("""
            using Galveto.MessagePack;

            public class Item
            {
                public int Count { get; set; }
            }

            [MessagePackGenerated<Item>(MessagePackUnitType.Read | MessagePackUnitType.Write)]
            public partial class Serializers;
            """));

        Assert.Null(result.Exception);
        var text = Assert.Single(result.GeneratedSources).SourceText.ToString();
        Assert.Contains("public static void Read(ref global::Galveto.MessagePack.MessagePackBinaryReader reader, out global::Item value)", text);
        // Only Item is named in the attribute, so int appears because Item.Count is an int and the
        // generator follows member types.
        Assert.Contains("public static void Read(ref global::Galveto.MessagePack.MessagePackBinaryReader reader, out int value)", text);
        Assert.Contains("public static void Write(global::Item value, ref global::Galveto.MessagePack.MessagePackBinaryWriter writer)", text);
        Assert.Contains("public static void Write(int value, ref global::Galveto.MessagePack.MessagePackBinaryWriter writer)", text);
    }

    /// <summary>
    /// The pipeline hands each target on as a pair of its symbol and its units; the output is
    /// reused only while a fresh computation of that pair equals the last one by value.
    /// </summary>
    [Fact]
    public void TargetsComputedAgainCompareEqualByValue()
    {
        var compilation = Compile("""
            using System.Collections.Generic;
            using Galveto.MessagePack;

            public class Item
            {
                public List<int> Counts { get; set; } = new();
                public Dictionary<string, (int, string)> Named { get; set; } = new();
                public Item? Next { get; set; }
            }

            public record Entry(string Name, int Count);

            [MessagePackGenerated<Item>(MessagePackUnitType.Read | MessagePackUnitType.Write)]
            [MessagePackGenerated<Entry>(MessagePackUnitType.Read)]
            public partial class Serializers;
            """);

        KeyValuePair<EquatableTypeSymbol, Target> Target()
        {
            // The output step has one input, which names a producing step and an index into its
            // outputs. That output's value is the pair for the single target type.
            var output = Run(compilation).TrackedOutputSteps["SourceOutput"].Single();
            var (source, index) = output.Inputs.Single();
            return (KeyValuePair<EquatableTypeSymbol, Target>)source.Outputs[index].Value;
        }

        var first = Target();
        var second = Target();
        // Without this check, Equal below could pass merely because both runs returned the same
        // cached object rather than equal values.
        Assert.NotSame(first.Value.Units.Dictionary, second.Value.Units.Dictionary);
        Assert.Equal(first, second);
        // Equal values must also hash equal, or a cache keyed on the pair would miss.
        Assert.Equal(first.Value.GetHashCode(), second.Value.GetHashCode());
    }
}
