/*
 * Emits C# source for MessagePack `Read` methods for primitive types, plus static helpers used
 * when generating object readers. Each `Visit*` method writes an optional inlining attribute, a
 * `Read(ref reader, out value)` signature via `WriteMethodAndIndentation`, and a body that decodes
 * one element from a `MessagePackBinaryReader`. Integer readers take the one-byte fixint path
 * inline and pass any other header byte to a `MessagePackHelpersRead.Larger*` helper. The static
 * helpers emit nested switch expressions that map name bytes to an index through a property trie,
 * and an expression that builds the result object from `propertyValueN` locals. Indentation scopes
 * are disposables, so closing braces are written in reverse order of opening, when each scope
 * ends.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Microsoft.CodeAnalysis;
using Galveto.MessagePack.SourceGenerators.PropertyTrie;

namespace Galveto.MessagePack.SourceGenerators.Generators;

public readonly partial record struct Read : ITypeInfoVisitor<ValueTuple>
{

	/// <summary>
	/// Writes a reader whose body is a single switch expression on the header byte; like every
	/// visitor here it returns `default` because the output is the emitted text, not the return
	/// value.
	/// </summary>
	public ValueTuple VisitBool(BoolTypeInfo typeInfo)
	{

		writer.WriteLine("[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]");
		// With `using var`, the method's closing brace is written only when this visitor returns,
		// after all body lines.
		using var indentation = WriteMethodAndIndentation();

		writer.WriteLine("value =");
		using var indentation2 = writer.Indent();
		writer.WriteLine("reader.ReadByte() switch");
		// The closing text is "};" because the switch is the right-hand side of the `value =`
		// assignment.
		using var indentation3 = writer.Indent("{", "};");
		writer.WriteLine("global::Galveto.MessagePack.MessagePackTypes.False => false,");
		writer.WriteLine("global::Galveto.MessagePack.MessagePackTypes.True => true,");
		// Any header other than the two boolean markers, including integer encodings of 0 or 1,
		// goes to `ElementNotBoolean`; as a switch arm it must be an expression whose type fits
		// `bool`.
		writer.WriteLine("_ => global::Galveto.MessagePack.MessagePackHelpersThrow.ElementNotBoolean()");

		return default;
	}

	public ValueTuple VisitByte(ByteTypeInfo typeInfo)
	{

		writer.WriteLine("[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]");
		using var indentation = WriteMethodAndIndentation();

		writer.WriteLine("var type = reader.ReadByte();");
		writer.WriteEmptyLine();
		// In MessagePack a positive fixint stores 0..127 in the header byte itself, so a header
		// such as 0x2A becomes 42 with no further bytes read.
		writer.WriteLine("if ((type & global::Galveto.MessagePack.MessagePackTypes.PositiveFixIntTypeMask) == global::Galveto.MessagePack.MessagePackTypes.PositiveFixIntFirst)");
		using (writer.Indent("{", "}")) {
			writer.WriteLine("value = type;");
			writer.WriteLine("return;");
		}
		writer.WriteEmptyLine();
		// Any other header byte is handed to the helper, which reads the remaining bytes for the
		// wider encodings.
		writer.WriteLine("value = global::Galveto.MessagePack.MessagePackHelpersRead.LargerByte(ref reader, type);");

		return default;
	}

	public ValueTuple VisitChar(CharTypeInfo typeInfo)
	{

		writer.WriteLine("[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]");
		using var indentation = WriteMethodAndIndentation();

		writer.WriteLine("var type = reader.ReadByte();");
		writer.WriteEmptyLine();
		writer.WriteLine("if ((type & global::Galveto.MessagePack.MessagePackTypes.PositiveFixIntTypeMask) == global::Galveto.MessagePack.MessagePackTypes.PositiveFixIntFirst)");
		using (writer.Indent("{", "}")) {
			// A positive fixint is at most 127, so the `unchecked` cast to `char` keeps its value.
			writer.WriteLine("value = unchecked((char)type);");
			writer.WriteLine("return;");
		}
		writer.WriteEmptyLine();
		writer.WriteLine("value = global::Galveto.MessagePack.MessagePackHelpersRead.LargerChar(ref reader, type);");

		return default;
	}

	public ValueTuple VisitDouble(DoubleTypeInfo typeInfo)
	{

		writer.WriteLine("[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]");
		using var indentation = WriteMethodAndIndentation();

		// Only the float 64 header is accepted here; float 32 or integer encodings are routed to
		// `ElementNotFloat64` and are not converted.
		writer.WriteLine("if (!reader.Match(global::Galveto.MessagePack.MessagePackTypes.Float64))");
		using (writer.Indent("{", "}")) {
			writer.WriteLine("global::Galveto.MessagePack.MessagePackHelpersThrow.ElementNotFloat64();");
		}
		writer.WriteLine("value = reader.ReadDouble();");

		return default;
	}

	public ValueTuple VisitFloat(FloatTypeInfo typeInfo)
	{

		writer.WriteLine("[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]");
		using var indentation = WriteMethodAndIndentation();

		// As with double, only the float 32 header is accepted, so a value encoded as float 64 is
		// not narrowed.
		writer.WriteLine("if (!reader.Match(global::Galveto.MessagePack.MessagePackTypes.Float32))");
		using (writer.Indent("{", "}")) {
			writer.WriteLine("global::Galveto.MessagePack.MessagePackHelpersThrow.ElementNotFloat32();");
		}
		writer.WriteLine("value = reader.ReadFloat();");

		return default;
	}

	public ValueTuple VisitInt(IntTypeInfo typeInfo)
	{

		writer.WriteLine("[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]");
		using var indentation = WriteMethodAndIndentation();

		writer.WriteLine("var type = reader.ReadByte();");
		writer.WriteEmptyLine();
		// The opening "if (" and closing ")" wrap the two-line condition written inside this
		// scope.
		using (writer.Indent("if (", ")")) {
			// The generated test uses non-short-circuit `|` and accepts both one-byte forms:
			// positive fixint 0..127 and negative fixint, whose header bytes 0xE0..0xFF stand for
			// -32..-1.
			writer.WriteLine("((type & global::Galveto.MessagePack.MessagePackTypes.PositiveFixIntTypeMask) == global::Galveto.MessagePack.MessagePackTypes.PositiveFixIntFirst) |");
			writer.WriteLine("((type & global::Galveto.MessagePack.MessagePackTypes.NegativeFixIntTypeMask) == global::Galveto.MessagePack.MessagePackTypes.NegativeFixIntFirst)");
		}
		using (writer.Indent("{", "}")) {
			// Reinterpreting the header as `sbyte` gives the fixint's value: 0xE0 becomes -32,
			// 0xFF becomes -1, and 0..127 stay unchanged.
			writer.WriteLine("value = unchecked((sbyte)type);");
			writer.WriteLine("return;");
		}
		writer.WriteEmptyLine();
		writer.WriteLine("value = global::Galveto.MessagePack.MessagePackHelpersRead.LargerInt(ref reader, type);");

		return default;
	}

	public ValueTuple VisitLong(LongTypeInfo typeInfo)
	{

		writer.WriteLine("[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]");
		using var indentation = WriteMethodAndIndentation();

		writer.WriteLine("var type = reader.ReadByte();");
		writer.WriteEmptyLine();
		using (writer.Indent("if (", ")")) {
			writer.WriteLine("((type & global::Galveto.MessagePack.MessagePackTypes.PositiveFixIntTypeMask) == global::Galveto.MessagePack.MessagePackTypes.PositiveFixIntFirst) |");
			writer.WriteLine("((type & global::Galveto.MessagePack.MessagePackTypes.NegativeFixIntTypeMask) == global::Galveto.MessagePack.MessagePackTypes.NegativeFixIntFirst)");
		}
		using (writer.Indent("{", "}")) {
			// The `sbyte` result widens implicitly to `long`, keeping the sign, so 0xFF still
			// reads as -1.
			writer.WriteLine("value = unchecked((sbyte)type);");
			writer.WriteLine("return;");
		}
		writer.WriteEmptyLine();
		writer.WriteLine("value = global::Galveto.MessagePack.MessagePackHelpersRead.LargerLong(ref reader, type);");

		return default;
	}

	public ValueTuple VisitSByte(SByteTypeInfo typeInfo)
	{

		writer.WriteLine("[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]");
		using var indentation = WriteMethodAndIndentation();

		writer.WriteLine("var type = reader.ReadByte();");
		writer.WriteEmptyLine();
		using (writer.Indent("if (", ")")) {
			writer.WriteLine("((type & global::Galveto.MessagePack.MessagePackTypes.PositiveFixIntTypeMask) == global::Galveto.MessagePack.MessagePackTypes.PositiveFixIntFirst) |");
			writer.WriteLine("((type & global::Galveto.MessagePack.MessagePackTypes.NegativeFixIntTypeMask) == global::Galveto.MessagePack.MessagePackTypes.NegativeFixIntFirst)");
		}
		using (writer.Indent("{", "}")) {
			// Both fixint ranges lie within `sbyte`, so the cast alone yields the final value.
			writer.WriteLine("value = unchecked((sbyte)type);");
			writer.WriteLine("return;");
		}
		writer.WriteEmptyLine();
		writer.WriteLine("value = global::Galveto.MessagePack.MessagePackHelpersRead.LargerSbyte(ref reader, type);");

		return default;
	}

	public ValueTuple VisitShort(ShortTypeInfo typeInfo)
	{

		writer.WriteLine("[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]");
		using var indentation = WriteMethodAndIndentation();

		writer.WriteLine("var type = reader.ReadByte();");
		writer.WriteEmptyLine();
		using (writer.Indent("if (", ")")) {
			writer.WriteLine("((type & global::Galveto.MessagePack.MessagePackTypes.PositiveFixIntTypeMask) == global::Galveto.MessagePack.MessagePackTypes.PositiveFixIntFirst) |");
			writer.WriteLine("((type & global::Galveto.MessagePack.MessagePackTypes.NegativeFixIntTypeMask) == global::Galveto.MessagePack.MessagePackTypes.NegativeFixIntFirst)");
		}
		using (writer.Indent("{", "}")) {
			// The `sbyte` value widens implicitly to `short`.
			writer.WriteLine("value = unchecked((sbyte)type);");
			writer.WriteLine("return;");
		}
		writer.WriteEmptyLine();
		writer.WriteLine("value = global::Galveto.MessagePack.MessagePackHelpersRead.LargerShort(ref reader, type);");

		return default;
	}

	public ValueTuple VisitUInt(UIntTypeInfo typeInfo)
	{

		writer.WriteLine("[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]");
		using var indentation = WriteMethodAndIndentation();

		writer.WriteLine("var type = reader.ReadByte();");
		writer.WriteEmptyLine();
		// Unsigned targets accept only the positive fixint form here; a negative fixint header
		// falls through to `LargerUint`.
		writer.WriteLine("if ((type & global::Galveto.MessagePack.MessagePackTypes.PositiveFixIntTypeMask) == global::Galveto.MessagePack.MessagePackTypes.PositiveFixIntFirst)");
		using (writer.Indent("{", "}")) {
			writer.WriteLine("value = type;");
			writer.WriteLine("return;");
		}
		writer.WriteEmptyLine();
		writer.WriteLine("value = global::Galveto.MessagePack.MessagePackHelpersRead.LargerUint(ref reader, type);");

		return default;
	}

	public ValueTuple VisitULong(ULongTypeInfo typeInfo)
	{

		writer.WriteLine("[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]");
		using var indentation = WriteMethodAndIndentation();

		writer.WriteLine("var type = reader.ReadByte();");
		writer.WriteEmptyLine();
		writer.WriteLine("if ((type & global::Galveto.MessagePack.MessagePackTypes.PositiveFixIntTypeMask) == global::Galveto.MessagePack.MessagePackTypes.PositiveFixIntFirst)");
		using (writer.Indent("{", "}")) {
			// The header byte widens implicitly to `ulong`.
			writer.WriteLine("value = type;");
			writer.WriteLine("return;");
		}
		writer.WriteEmptyLine();
		writer.WriteLine("value = global::Galveto.MessagePack.MessagePackHelpersRead.LargerUlong(ref reader, type);");

		return default;
	}

	public ValueTuple VisitUShort(UShortTypeInfo typeInfo)
	{

		writer.WriteLine("[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]");
		using var indentation = WriteMethodAndIndentation();

		writer.WriteLine("var type = reader.ReadByte();");
		writer.WriteEmptyLine();
		writer.WriteLine("if ((type & global::Galveto.MessagePack.MessagePackTypes.PositiveFixIntTypeMask) == global::Galveto.MessagePack.MessagePackTypes.PositiveFixIntFirst)");
		using (writer.Indent("{", "}")) {
			writer.WriteLine("value = type;");
			writer.WriteLine("return;");
		}
		writer.WriteEmptyLine();
		writer.WriteLine("value = global::Galveto.MessagePack.MessagePackHelpersRead.LargerUshort(ref reader, type);");

		return default;
	}

	/// <summary>
	/// Emits a method body that throws and an `#error` directive, so the generated file fails to
	/// compile for a type without a reader; no inlining attribute is written.
	/// </summary>
	public ValueTuple VisitUnknown(UnknownTypeInfo typeInfo)
	{
		using var indentation = WriteMethodAndIndentation();

		writer.WriteLine("throw new global::System.NotImplementedException();");
		writer.WriteEmptyLine();
		writer.WriteLine("#error Not implemented");

		return default;
	}

	/// <summary>
	/// Collects user-declared `Read` methods that match the generated shape: public, static,
	/// returning void, with a `ref MessagePackBinaryReader` first parameter and an `out` second
	/// parameter. Each match becomes a key built from the out parameter's type with
	/// `UnitType.Read`, paired with whether it is a partial definition. Every other member yields
	/// an empty array, which `SelectMany` drops.
	/// </summary>
	public static IEnumerable<KeyValuePair<Unit, UnitExistingDefinition>> RetrieveExistingUnitDefinitions(INamedTypeSymbol targetTypeSymbol) =>
		targetTypeSymbol.GetMembers("Read").SelectMany(symbol =>
			symbol is IMethodSymbol { DeclaredAccessibility: Accessibility.Public, IsStatic: true, Parameters: { Length: 2 } parameters } method
			&& parameters[0] is { RefKind: RefKind.Ref } readerParameter
			&& readerParameter.Type.FullyQualifiedName == "global::Galveto.MessagePack.MessagePackBinaryReader"
			&& parameters[1] is { RefKind: RefKind.Out } valueParameter
			&& method.ReturnType.FullyQualifiedName == "void"
				? new[] {
					new KeyValuePair<Unit, UnitExistingDefinition>(
						new Unit(new EquatableTypeSymbol(valueParameter.Type), UnitType.Read),
						new UnitExistingDefinition(method.IsPartialDefinition))
				}
				: Array.Empty<KeyValuePair<Unit, UnitExistingDefinition>>());

	private void WriteAggressiveInliningHint() => writer.WriteLine("[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]");

	private void WriteNoInliningHint() => writer.WriteLine("[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]");

	/// <summary>
	/// Adds "partial " when `unitAction` is `WithPartial`, so the emitted method implements a
	/// declared partial signature. The returned scope writes the closing brace when disposed, so
	/// callers must keep it alive until the body is written.
	/// </summary>
	private Indentation WriteMethodAndIndentation()
	{
		writer.WriteLine("public static " + (unitAction is UnitAction.WithPartial ? "partial " : string.Empty) + "void Read(ref global::Galveto.MessagePack.MessagePackBinaryReader reader, out " + type.FullyQualifiedName + " value)");
		return writer.Indent("{", "}");
	}

	private static readonly bool FSharpUnionsWithCaseNames = true;

	/// <summary>
	/// Walks a trie of names that share one length and emits a nested switch expression yielding a
	/// property index, or -1 when no name matches. A branch switches on the byte at its `Index`,
	/// and each arm holds the switch for the names that have that byte there. A leaf compares the
	/// whole `propertyNameBytes` span against each remaining UTF-8 literal.
	/// </summary>
	internal static void WritePropertyNameSwitch(IndentedTextWriter writer, IPropertyTrieForLength node)
	{
		switch (node) {
			case PropertyTrieBranch branch:
				writer.WriteLine($"propertyNameBytes[{branch.Index}] switch");
				// The closing "}," matches the comma after leaf arms, so a nested switch can stand
				// as the value of an enclosing arm.
				using (writer.Indent("{", "},")) {
					// Arms are ordered by key, and leaf names by name, so the same trie always
					// produces the same text.
					foreach (var pair in branch.Values.Dictionary.OrderBy(pair => pair.Key)) {
						writer.WriteLine($"{pair.Key} =>");
						using (writer.Indent()) {
							WritePropertyNameSwitch(writer, pair.Value);
						}
					}
					writer.WriteLine("_ =>");
					using (writer.Indent()) {
						writer.WriteLine("-1");
					}
				}
				break;
			case PropertyTrieLeaf leaf:
				writer.WriteLine("propertyNameBytes switch");
				using (writer.Indent("{", "},")) {
					foreach (var value in leaf.Values.HashSet.OrderBy(value => value.Name)) {
						// The `when` guard compares the full span with the name's `u8` literal, so
						// a name that reaches this leaf still needs every byte to match.
						writer.WriteLine("var name when global::System.MemoryExtensions.SequenceEqual(name, \"" + value.Name + "\"u8) =>");
						using (writer.Indent()) {
							writer.WriteLine($"{value.Index},");
						}
					}
					writer.WriteLine("_ =>");
					using (writer.Indent()) {
						writer.WriteLine("-1");
					}
				}
				break;
			default:
				// Only branch and leaf nodes are handled; any other node type throws at generation
				// time.
				throw new InvalidOperationException("This should be unreachable.");
		}
	}

	/// <summary>
	/// Emits `value = ...` from locals `propertyValue0..N-1`. The first `constructorParameterCount`
	/// values are passed positionally to the constructor, in property order, and the rest are set
	/// by name in an object initializer. For example, 3 properties with a count of 1 give
	/// `new(propertyValue0)` followed by `{ B = propertyValue1, C = propertyValue2, };`. Zero
	/// properties give `new();`.
	/// </summary>
	internal static void WriteValueConstruction(IndentedTextWriter writer, ImmutableArray<KeyValuePair<string, NestedTypeInfo>> properties, int constructorParameterCount)
	{
		var hasConstructorParameters = constructorParameterCount > 0;
		var hasInitializedProperties = properties.Length > constructorParameterCount;

		writer.WriteLine("value =");
		using var indentation = writer.Indent();

		if (!hasConstructorParameters && !hasInitializedProperties) {
			writer.WriteLine("new();");
			return;
		}

		if (hasConstructorParameters) {
			// The semicolon is left off when an initializer follows, so the constructor call and
			// the initializer form one expression.
			using (writer.Indent("new(", hasInitializedProperties ? ")" : ");")) {
				// `Write` keeps each comma on the same line as its argument, so the line break
				// comes after the comma.
				writer.Write("propertyValue0");
				for (var index = 1; index < constructorParameterCount; index++) {
					writer.WriteLine(",");
					writer.Write($"propertyValue{index}");
				}
				// Ends the last argument's line before the closing parenthesis is written.
				writer.WriteLine();
			}
		}

		if (hasInitializedProperties) {
			if (!hasConstructorParameters) {
				// Without constructor arguments a target-typed `new()` must come before the
				// initializer braces.
				writer.WriteLine("new()");
			}
			using (writer.Indent("{", "};")) {
				// Initializer indices continue from the constructor count, so each property keeps
				// the local numbered by its position.
				for (var index = constructorParameterCount; index < properties.Length; index++) {
					writer.WriteLine($"{properties[index].Key} = propertyValue{index},");
				}
			}
		}
	}

	/// <summary>
	/// Builds the same trie-driven switch as `WritePropertyNameSwitch`, but over `caseNameBytes`;
	/// it yields the leaf's index, or -1 when no name matches.
	/// </summary>
	internal static void WriteCaseNameSwitch(IndentedTextWriter writer, IPropertyTrieForLength node)
	{
		switch (node) {
			case PropertyTrieBranch branch:
				writer.WriteLine($"caseNameBytes[{branch.Index}] switch");
				using (writer.Indent("{", "},")) {
					foreach (var pair in branch.Values.Dictionary.OrderBy(pair => pair.Key)) {
						writer.WriteLine($"{pair.Key} =>");
						using (writer.Indent()) {
							WriteCaseNameSwitch(writer, pair.Value);
						}
					}
					writer.WriteLine("_ =>");
					using (writer.Indent()) {
						writer.WriteLine("-1");
					}
				}
				break;
			case PropertyTrieLeaf leaf:
				writer.WriteLine("caseNameBytes switch");
				using (writer.Indent("{", "},")) {
					foreach (var value in leaf.Values.HashSet.OrderBy(value => value.Name)) {
						writer.WriteLine("var name when global::System.MemoryExtensions.SequenceEqual(name, \"" + value.Name + "\"u8) =>");
						using (writer.Indent()) {
							writer.WriteLine($"{value.Index},");
						}
					}
					writer.WriteLine("_ =>");
					using (writer.Indent()) {
						writer.WriteLine("-1");
					}
				}
				break;
			default:
				throw new InvalidOperationException("This should be unreachable.");
		}
	}
}
