/*
 * An incremental Roslyn generator that finds partial classes and structs carrying the generic
 * MessagePackGenerated attribute and emits one extra source file for each. The attributes on a
 * type become a set of Read/Write units, one per type argument and flag. Initialize merges these
 * units per target symbol. CalculateTarget then widens them through their dependencies until no
 * new unit appears. GenerateSource writes the file: the enclosing partial declarations, the
 * target's interface list, each introduced unit's body, the ObjectRead/ObjectWrite dispatchers,
 * and a file-local class of per-Type delegate tables that those dispatchers consult.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;
using Galveto.MessagePack.SourceGenerators.Generators;
using KeyValuePair = System.Collections.Generic.KeyValuePair<
	Microsoft.CodeAnalysis.INamedTypeSymbol,
	(System.Collections.Immutable.ImmutableHashSet<Galveto.MessagePack.SourceGenerators.Unit>,
	 Microsoft.CodeAnalysis.SemanticModel)>;
using GeneratingPair = System.Collections.Generic.KeyValuePair<
	Galveto.MessagePack.SourceGenerators.EquatableTypeSymbol,
	Galveto.MessagePack.SourceGenerators.Target>;

namespace Galveto.MessagePack.SourceGenerators;

[Generator]
public sealed class Generator :
	IIncrementalGenerator
{
	/// <summary>
	/// Every UnitType value in the order Enum.GetValues returns them, which is sorted by value. The
	/// array comes fresh from ToArray, so wrapping it without a copy leaves no other reference to
	/// it.
	/// </summary>
	private static readonly ImmutableArray<UnitType> UnitTypes =
		ImmutableCollectionsMarshal.AsImmutableArray(
			Enum.GetValues(typeof(UnitType))
			.Cast<UnitType>()
			.ToArray());

	/// <summary>
	/// Fully qualified but without the "global::" prefix, e.g. "Ns.Outer.Box&lt;T&gt;". It is used
	/// for the namespace line and the generated hint name.
	/// </summary>
	private static readonly SymbolDisplayFormat FullyWithoutGlobalDisplayFormat =
		SymbolDisplayFormat.FullyQualifiedFormat
		.WithGlobalNamespaceStyle(SymbolDisplayGlobalNamespaceStyle.Omitted);

	/// <summary>
	/// Only the simple name plus type parameters, with keywords escaped, e.g. "Box&lt;T&gt;". This
	/// is the form a partial redeclaration and the ObjectMappings type argument need.
	/// </summary>
	private static readonly SymbolDisplayFormat NameWithTypeParametersDisplayFormat =
		new(
			genericsOptions: SymbolDisplayGenericsOptions.IncludeTypeParameters,
			miscellaneousOptions: SymbolDisplayMiscellaneousOptions.EscapeKeywordIdentifiers);

	/// <summary>
	/// Runs once per attribute-syntax match. Every attribute on that declaration must have exactly
	/// one type argument and exactly one int constructor argument. Flags are collected per type
	/// argument, so [..&lt;Foo&gt;(Read)] plus [..&lt;Foo&gt;(Write)] yields both units for Foo.
	/// </summary>
	private static KeyValuePair CalculateProposedUnits(
		GeneratorAttributeSyntaxContext context)
	{
		var targetTypeSymbol = (INamedTypeSymbol)context.TargetSymbol;

		// The value of the 1ºth constructor argument is known to be of type
		// MessagePackUnitType, and thus is an Int32.
		// Types that were annotated more than once get all their units merged.
		var proposedUnits = context
			.Attributes
			.Select(attributeData =>
			{
				if (
					attributeData is not
					{
						AttributeClass.TypeArguments: [{ } typeSymbol],
						ConstructorArguments: [{ Value: int flags }]
					})
				{
					// Any other shape stops generation for this match instead of guessing at
					// units.
					throw new("Unexpected attribute data.");
				}
				// The wrapped symbol becomes the GroupBy key, so repeated attributes for the same
				// type argument fall into one group.
				return new KeyValuePair<EquatableTypeSymbol, int>(new(typeSymbol), flags);
			})
			.GroupBy(
				pair => pair.Key,
				pair => pair.Value)
			.SelectMany(grouping => AsUnitTypes(grouping)
				.Select(unitType => new Unit(
					grouping.Key,
					unitType)))
			.ToImmutableHashSet();

		return new(
			targetTypeSymbol,
			(proposedUnits,
			 context.SemanticModel));
	}

	/// <summary>
	/// ORs all flags of one group into a single mask and yields each UnitType whose bits overlap
	/// it. Aggregate without a seed would throw on an empty sequence, but GroupBy groupings always
	/// have at least one element. A UnitType whose value is zero can never be yielded.
	/// </summary>
	private static IEnumerable<UnitType> AsUnitTypes(
		IEnumerable<int> flags)
	{
		var allFlags = flags.Aggregate((accumulate, element) =>
			accumulate | element);
		foreach (var unitType in UnitTypes)
		{
			if ((allFlags & (int)unitType) != 0)
			{
				yield return unitType;
			}
		}
	}

	/// <summary>
	/// A worklist loop that runs to a fixed point. Each round drops units already introduced and
	/// units with a non-partial existing definition, and marks units with only partial definitions
	/// as WithPartial. It computes type info for the rest, then asks the Dependencies visitor for
	/// the next round's candidates. Because introducedUnits only grows and is excluded each round,
	/// a cycle of dependencies ends once every unit in it has been introduced.
	/// </summary>
	private static Target CalculateTarget(
		SemanticModel semanticModel,
		INamedTypeSymbol targetTypeSymbol,
		ImmutableHashSet<Unit> proposedUnits)
	{
		var existingDefinitions =
			RetrieveExistingUnitDefinitions(
				semanticModel,
				targetTypeSymbol);
		var introducedUnits = ImmutableDictionary<Unit, UnitInfo>.Empty;
		while (true)
		{
			var newUnitInfo = proposedUnits
				.Select(unit =>
				{
					if (introducedUnits.ContainsKey(unit))
					{
						// Null means the unit was handled in an earlier round; the Where below
						// drops it.
						return default(KeyValuePair<Unit, UnitAction>?);
					}
					UnitAction action;
					if (existingDefinitions.TryGetValue(
						unit,
						out var existingDefinition))
					{
						if (existingDefinition.IsPartial)
						{
							action = UnitAction.WithPartial;
						}
						else
						{
							// Bail out if type already implements target unit.
							return default;
						}
					}
					else
					{
						action = UnitAction.Regular;
					}
					return new KeyValuePair<Unit, UnitAction>?(
						new(unit, action));
				})
				.Where(nullable => nullable.HasValue)
				.Select(nullable => nullable!.Value)
				.GroupBy(
					pair => pair.Key,
					pair => pair.Value)
				.Select(grouping => new KeyValuePair<Unit, UnitInfo>(
					grouping.Key,
					new(
						CalculateTypeInfo.From(
							semanticModel,
							grouping.Key.TypeSymbol.TypeSymbol),
						grouping.Any(unitInfo => unitInfo == UnitAction.WithPartial) ?
							UnitAction.WithPartial :
							UnitAction.Regular)))
				.ToImmutableArray();

			// No new units this round means the dependency closure is complete.
			if (newUnitInfo.Length == 0)
			{
				break;
			}
			// The next round considers only dependencies of units introduced in this round.
			// Dependencies of earlier rounds were already expanded, so the set is replaced, not
			// merged.
			proposedUnits = newUnitInfo
				.SelectMany(pair => pair.Value.TypeInfo.Accept<Dependencies, ImmutableHashSet<Unit>>(
					new Dependencies(
						semanticModel,
						pair.Key.Type)))
				.ToImmutableHashSet();
			// Recorded after collecting dependencies so that next round's ContainsKey check skips
			// these units.
			introducedUnits = introducedUnits.SetItems(newUnitInfo);
		}

		// Touched units are those the target will implement. They are the units the user already
		// wrote in full plus every introduced unit. The two sources cannot overlap, because a unit
		// with a non-partial definition is never introduced, so ToImmutableDictionary sees no
		// duplicate key.
		var touchedUnits = existingDefinitions
			.Where(pair => !pair.Value.IsPartial)
			.Select(pair => pair.Key)
			.Concat(introducedUnits
				.Select(pair => pair.Key))
			.ToImmutableDictionary(
				pair => pair,
				pair => CalculateTypeInfo.From(
					semanticModel,
					pair.TypeSymbol.TypeSymbol));
		return new(
			new(introducedUnits),
			new(touchedUnits));
	}

	/// <summary>
	/// Existing Read and Write definitions are merged per unit. A unit counts as partial only if
	/// every definition found for it is partial; a single complete one makes the generator leave
	/// that unit alone.
	/// </summary>
	private static ImmutableDictionary<Unit, UnitExistingDefinition>
		RetrieveExistingUnitDefinitions(
			SemanticModel semanticModel,
			INamedTypeSymbol targetTypeSymbol)
	{
		return Enumerable.Empty<KeyValuePair<Unit, UnitExistingDefinition>>()
			.Concat(Read.RetrieveExistingUnitDefinitions(targetTypeSymbol))
			.Concat(Write.RetrieveExistingUnitDefinitions(targetTypeSymbol))
			.GroupBy(
				pair => pair.Key,
				pair => pair.Value)
			.ToImmutableDictionary(
				pair => pair.Key,
				pair => new UnitExistingDefinition(
					pair.All(existingDefinition => existingDefinition.IsPartial)));
	}
	
	/// <summary>
	/// Collect gathers every match into one array, so that matches from several partial
	/// declarations of the same type can be grouped by symbol and their units merged before the
	/// target is computed.
	/// </summary>
	public void Initialize(
		IncrementalGeneratorInitializationContext context)
	{
		var syntaxProvider = context.SyntaxProvider;
		context.RegisterSourceOutput(
			syntaxProvider.ForAttributeWithMetadataName(
				"Galveto.MessagePack.MessagePackGeneratedAttribute`1",
				static (syntaxNode, cancellationToken) =>
					IsPartialClassOrStruct(syntaxNode),
				static (generatorAttributeSyntaxContext, cancellationToken) =>
					CalculateProposedUnits(generatorAttributeSyntaxContext))
				.Collect()
				.SelectMany((pairs, cancellationToken) => pairs
					.GroupBy(
						pair => pair.Key,
						pair =>pair.Value,
						SymbolEqualityComparer.Default)
					.Select(grouping =>
					{
						var targetTypeSymbol = (INamedTypeSymbol)grouping.Key;
						// All entries of a group share the target symbol, so the first entry's
						// semantic model serves the whole type.
						var semanticModel = grouping.First().Item2;
						var proposedUnits = grouping
							.SelectMany(item => item.Item1)
							.ToImmutableHashSet();
						var target = CalculateTarget(
							semanticModel,
							targetTypeSymbol,
							proposedUnits);
						return new GeneratingPair(
							new(targetTypeSymbol),
							target);
					})),
			GenerateSource);
	}

	/// <summary>
	/// Only the attributed declaration itself must be marked partial. Record declarations use their
	/// own syntax node, not ClassDeclarationSyntax or StructDeclarationSyntax, so they never pass
	/// this check.
	/// </summary>
	private static bool IsPartialClassOrStruct(SyntaxNode syntaxNode) =>
		syntaxNode is ClassDeclarationSyntax classDeclarationSyntax ?
			IsPartial(classDeclarationSyntax) :
			syntaxNode is StructDeclarationSyntax structDeclarationSyntax ?
				IsPartial(structDeclarationSyntax) :
				false;

	private static bool IsPartial(
		TypeDeclarationSyntax typeDeclarationSyntax) =>
		typeDeclarationSyntax.Modifiers.Any(SyntaxKind.PartialKeyword);

	/// <summary>
	/// The hint name swaps angle brackets for braces, e.g. "Ns.Box&lt;T&gt;" becomes "Ns.Box{T}.g".
	/// This keeps generic targets from putting '&lt;' or '&gt;' into a generated file name.
	/// </summary>
	public static void GenerateSource(
		SourceProductionContext context,
		GeneratingPair pair)
	{
		using var textWriter = new StringWriter();
		using var writer = new IndentedTextWriter(textWriter);
		var typeSymbol = pair.Key.TypeSymbol;
		WriteTargetFile(typeSymbol, pair.Value, writer);
		context.AddSource(
			typeSymbol.ToDisplayString(FullyWithoutGlobalDisplayFormat).Replace('<', '{').Replace('>', '}') + ".g",
			SourceText.From(textWriter.ToString(), Encoding.UTF8));
	}

	private static void WriteTargetFile(
		ITypeSymbol typeSymbol,
		Target value,
		IndentedTextWriter writer)
	{
		WriteTargetFileHeader(
			typeSymbol,
			writer);
		// A nested target is declared inside partial declarations of its containing types,
		// outermost first; they are closed before the file-local mappings.
		var containingIndentations = new Stack<Indentation>();
		var containingTypes = new Stack<INamedTypeSymbol>();
		// Walking outward pushes the innermost container first. For a target A.B.C the pushes are
		// B then A, and enumerating the stack yields A then B.
		for (var containingType = typeSymbol.ContainingType; containingType is not null; containingType = containingType.ContainingType)
		{
			containingTypes.Push(containingType);
		}
		foreach (var containingType in containingTypes)
		{
			var containingTypeKind = containingType.TypeKind switch
			{
				TypeKind.Struct => "struct",
				TypeKind.Interface => "interface",
				_ => "class",
			};
			// A record struct container becomes "partial record struct"; a class-like record
			// becomes "partial record class".
			writer.WriteLine("partial " + (containingType.IsRecord ? "record " : "") + containingTypeKind + " " + containingType.ToDisplayString(NameWithTypeParametersDisplayFormat));
			// These scopes stay open until the target's own declaration is done, and are disposed
			// innermost first below.
			containingIndentations.Push(writer.Indent("{", "}"));
		}
		WriteTargetFileTypeHeader(
			typeSymbol,
			value,
			writer);
		using (_ = writer.Indent("{", "}"))
		{
			var first = true;
			// Sorted so the emitted order does not depend on hash-dictionary order. Only
			// introduced units get bodies here; units the user already completed appear only in
			// the interface list.
			foreach (var pair in value
				.Units
				.Dictionary
				.OrderBy(pair => pair.Key))
			{
				var unit = pair.Key;
				var unitInfo = pair.Value;

				if (first)
				{
					first = false;
				}
				else
				{
					// Two blank lines separate consecutive units, and none come before the first.
					writer.WriteLineNoTabs(string.Empty);
					writer.WriteLineNoTabs(string.Empty);
				}

				WriteUnit(
					unit,
					unitInfo,
					unitInfo.Action,
					writer);
			}

			WriteTargetObjectMethods(
				typeSymbol,
				value,
				writer);
		}

		while (containingIndentations.Count > 0)
		{
			containingIndentations.Pop().Dispose();
		}

		WriteTargetObjectMappings(
			typeSymbol,
			value,
			writer);
	}

	private static void WriteTargetFileHeader(
		ITypeSymbol typeSymbol,
		IndentedTextWriter writer)
	{
		writer.WriteLineNoTabs("/// <compiler-generated />");
		writer.WriteLineNoTabs(string.Empty);
		writer.WriteLineNoTabs("#nullable enable");
		writer.WriteLineNoTabs(string.Empty);

		// A target in the global namespace gets no namespace line, so its declarations stay at
		// file scope.
		if (typeSymbol.ContainingNamespace.IsGlobalNamespace)
		{
			return;
		}

		var ns = typeSymbol
			.ContainingNamespace
			.ToDisplayString(FullyWithoutGlobalDisplayFormat);
		// A file-scoped namespace needs no closing brace, so later code never has to close it.
		writer.WriteLine("namespace " + ns + ";");
		writer.WriteLineNoTabs(string.Empty);
	}
	
	/// <summary>
	/// Writes "partial class Name&lt;T&gt;" without accessibility, which other partial declarations
	/// of the type supply. Any kind other than class or struct throws, though the syntax filter
	/// already admits only classes and structs.
	/// </summary>
	private static void WriteTargetFileTypeHeader(
		ITypeSymbol typeSymbol,
		Target value,
		IndentedTextWriter writer)
	{
		var typeKind = typeSymbol.TypeKind switch
		{
			TypeKind.Class => "class",
			TypeKind.Struct => "struct",
			_ => throw new Exception("Unsupported type kind."),
		};
		writer.Write("partial " + typeKind + " " + typeSymbol.ToDisplayString(NameWithTypeParametersDisplayFormat));
		using var units = value
			.TouchedUnits
			.Dictionary
			.Keys
			.OrderBy(unit => unit)
			.GetEnumerator();
		void InterfaceName(
			Unit unit,
			IndentedTextWriter writer)
		{
			writer.Write(UnitInterfaceName(unit));
		}
		// The enumerator is advanced by hand so commas go between entries only. The two
		// object-level interfaces are appended only when the type touches at least one unit.
		if (units.MoveNext())
		{
			writer.WriteLine(" :");
			using (_ = writer.Indent())
			{
				InterfaceName(units.Current, writer);
				while (units.MoveNext())
				{
					writer.WriteLine(",");
					InterfaceName(units.Current, writer);
				}
				writer.WriteLine(",");
				writer.Write("global::Galveto.MessagePack.IMessagePackObjectRead");
				writer.WriteLine(",");
				writer.Write("global::Galveto.MessagePack.IMessagePackObjectWrite");
			}
			writer.WriteEmptyLine();
		}
	}

	// The interface that a unit's generated Read or Write implements, named in the type header
	// and in the constraints of the object mappings.
	private static string UnitInterfaceName(Unit unit) =>
		$"global::Galveto.MessagePack.IMessagePack{unit.Type}<{unit.TypeSymbol.FullyQualifiedName}>";

	/// <summary>
	/// Each unit's body comes from the Read or Write visitor run over the unit's type info.
	/// ValueTuple serves as an empty result type.
	/// </summary>
	private static void WriteUnit(
		Unit unit,
		UnitInfo unitInfo,
		UnitAction action,
		IndentedTextWriter writer)
	{
		switch (unit.Type)
		{
			case UnitType.Read:
				unitInfo.TypeInfo.Accept<Read, ValueTuple>(new Read(
					unit.TypeSymbol,
					unitInfo,
					action,
					writer));
				break;
			case UnitType.Write:
				unitInfo.TypeInfo.Accept<Write, ValueTuple>(new Write(
					unit.TypeSymbol,
					unitInfo,
					action,
					writer));
				break;
			default:
				throw new Exception($"Unsupported unit type: {unit.Type}");
		}
	}

	private static void WriteTargetObjectMethods(
		ITypeSymbol typeSymbol,
		Target target,
		IndentedTextWriter writer)
	{
		writer.WriteEmptyLine();
		writer.WriteEmptyLine();
		writer.WriteLine("public static object? ObjectRead(ref global::Galveto.MessagePack.MessagePackBinaryReader reader, global::System.Type type)");
		using (_ = writer.Indent("{", "}"))
		{
			// ObjectMappings is closed over the target itself, which meets its constraints through
			// the interfaces listed in the header.
			writer.WriteLine($"if (!ObjectMappings<{typeSymbol.ToDisplayString(NameWithTypeParametersDisplayFormat)}>.ReadMappings.TryGetValue(type, out var objectRead))");
			using (_ = writer.Indent("{", "}"))
			{
				writer.WriteLine("throw new();");
			}
			writer.WriteEmptyLine();
			writer.WriteLine("return objectRead(ref reader);");
		}

		writer.WriteEmptyLine();
		writer.WriteEmptyLine();
		writer.WriteLine("public static void ObjectWrite(object? value, global::System.Type type, ref global::Galveto.MessagePack.MessagePackBinaryWriter writer)");
		using (_ = writer.Indent("{", "}"))
		{
			writer.WriteLine($"if (!ObjectMappings<{typeSymbol.ToDisplayString(NameWithTypeParametersDisplayFormat)}>.WriteMappings.TryGetValue(type, out var objectWrite))");
			using (_ = writer.Indent("{", "}"))
			{
				// An unmapped type is reported rather than silently skipped.
				writer.WriteLine("throw new global::System.NotSupportedException();");
			}
			writer.WriteEmptyLine();
			writer.WriteLine("objectWrite(value, ref writer);");
		}
	}
	
	private static void WriteTargetObjectMappings(
		ITypeSymbol typeSymbol,
		Target value,
		IndentedTextWriter writer)
	{
		// One read entry. The key and the out type are the same name, so the delegate calls the
		// Read overload for that exact type and boxes the result.
		static void WriteReadTypeMapping(
			IndentedTextWriter writer,
			string targetTypeName,
			string keyType,
			string valueType)
		{
			writer.WriteLine("new(");
			using (_ = writer.Indent())
			{
				writer.WriteLine("typeof(" + keyType + "),");
				writer.WriteLine("static (ref global::Galveto.MessagePack.MessagePackBinaryReader reader) =>");
				using (_ = writer.Indent("{", "}"))
				{
					writer.WriteLine(targetTypeName + ".Read(ref reader, out " + valueType + " typedValue);");
					writer.WriteLine("return typedValue;");
				}
			}
			writer.Write(")");
		}

		static void WriteWriteTypeMapping(
			IndentedTextWriter writer,
			string targetTypeName,
			string keyType,
			string valueType)
		{
			writer.WriteLine("new(");
			using (_ = writer.Indent())
			{
				writer.WriteLine("typeof(" + keyType + "),");
				writer.WriteLine("static (object? value, ref global::Galveto.MessagePack.MessagePackBinaryWriter writer) =>");
				using (_ = writer.Indent())
				{
					// The boxed value is cast back to the unit's own type, which may differ from
					// the key type when an additional write type maps to it.
					writer.WriteLine(targetTypeName + ".Write((" + valueType + ")value!, ref writer)");
				}
			}
			writer.Write(")");
		}

		writer.WriteEmptyLine();
		writer.WriteEmptyLine();
		writer.WriteLine("file delegate object? ObjectRead(ref global::Galveto.MessagePack.MessagePackBinaryReader reader);");
		writer.WriteEmptyLine();
		writer.WriteLine("file delegate void ObjectWrite(object? value, ref global::Galveto.MessagePack.MessagePackBinaryWriter writer);");
		writer.WriteEmptyLine();
		writer.WriteEmptyLine();
		// The target comes in as TTarget, so the mappings reach a generic or nested private target
		// through the unit interfaces that it implements.
		var constraints = string.Join(", ", value.TouchedUnits.Dictionary.Keys
			.OrderBy(unit => unit)
			.Select(UnitInterfaceName));
		// With no touched units there is no constraint list, and both tables below come out empty,
		// so TTarget's Read and Write are never called.
		writer.WriteLine("file static class ObjectMappings<TTarget>" + (constraints.Length > 0 ? " where TTarget : " + constraints : ""));
		using (_ = writer.Indent("{", "}"))
		{
			var targetTypeName = "TTarget";
			writer.WriteLine("public static readonly global::System.Collections.Frozen.FrozenDictionary<global::System.Type, ObjectRead> ReadMappings =");
			using (_ = writer.Indent())
			{
				writer.WriteLine("global::System.Collections.Frozen.FrozenDictionary.ToFrozenDictionary(");
				using (_ = writer.Indent())
				{
					writer.WriteLine("new global::System.Collections.Generic.KeyValuePair<global::System.Type, ObjectRead>[]");
					using (_ = writer.Indent("{", "}"))
					{
						// One read entry for each distinct type with a Read unit, in name order.
						using var enumerator = value.TouchedUnits.Dictionary.Keys
							.Where(unit => unit.Type == UnitType.Read)
							.Select(unit => unit.TypeSymbol.FullyQualifiedName)
							.Distinct()
							.OrderBy(name => name)
							.GetEnumerator();
						if (enumerator.MoveNext())
						{
							var keyType = enumerator.Current;
							WriteReadTypeMapping(
								writer,
								targetTypeName,
								keyType,
								keyType);
							while (enumerator.MoveNext())
							{
								writer.WriteLine(",");
								keyType = enumerator.Current;
								WriteReadTypeMapping(
									writer,
									targetTypeName,
									keyType,
									keyType);
							}

							writer.WriteLine();
						}
					}
				}
				writer.WriteLine(");");
			}

			writer.WriteEmptyLine();
			writer.WriteEmptyLine();
			writer.WriteLine("public static readonly global::System.Collections.Frozen.FrozenDictionary<global::System.Type, ObjectWrite> WriteMappings =");
			using (_ = writer.Indent())
			{
				writer.WriteLine("global::System.Collections.Frozen.FrozenDictionary.ToFrozenDictionary(");
				using (_ = writer.Indent())
				{
					writer.WriteLine("new global::System.Collections.Generic.KeyValuePair<global::System.Type, ObjectWrite>[]");
					using (_ = writer.Indent("{", "}"))
					{
						// Each Write unit contributes its own name plus whatever the
						// AdditionalWriteTypes visitor returns, all pointing at the unit's type.
						// If two units claim one key, the first in the touched dictionary's
						// enumeration wins. Keys are unique before the frozen dictionary is built.
						var enumerator = value.TouchedUnits.Dictionary
							.Where(pair => pair.Key.Type == UnitType.Write)
							.SelectMany(
								pair => pair.Value.Accept<AdditionalWriteTypes, ImmutableHashSet<string>>(
									new AdditionalWriteTypes(
										pair.Key.TypeSymbol))
									.Add(pair.Key.TypeSymbol.FullyQualifiedName)
									.Select(keyType => new
									{
										Key = keyType,
										Value = pair.Key.TypeSymbol.FullyQualifiedName,
									}))
							.GroupBy(
								tuple => tuple.Key,
								tuple => tuple.Value)
							.Select(grouping => new
							{
								Key = grouping.Key,
								Value = grouping.First(),
							})
							.OrderBy(
								tuple => tuple.Key,
								StringComparer.InvariantCulture)
							.ToList()
							.GetEnumerator();
						if (enumerator.MoveNext())
						{
							var tuple = enumerator.Current;
							var keyType = tuple.Key;
							var valueType = tuple.Value;
							WriteWriteTypeMapping(
								writer,
								targetTypeName,
								keyType,
								valueType);
							while (enumerator.MoveNext())
							{
								writer.WriteLine(",");
								tuple = enumerator.Current;
								keyType = tuple.Key;
								valueType = tuple.Value;
								WriteWriteTypeMapping(
									writer,
									targetTypeName,
									keyType,
									valueType);
							}

							// Ends the last entry's line before the array's closing brace.
							writer.WriteLine();
						}
					}
				}
				writer.WriteLine(");");
			}
		}
	}
}
