/*
 * Emits C# source that reads F# union values from MessagePack. Each value is an array whose first
 * element names the case, as a UTF-8 string or an unsigned integer tag depending on
 * FSharpUnionsWithCaseNames, followed by the case's fields, so the array length is the field count
 * plus one. A single case is checked against one precomputed header byte sequence and then built
 * directly. Cases that share one field count check the array header once and then dispatch on the
 * tag or name. Mixed field counts read the array length first and route to one generated local
 * function per count. All output goes to the shared writer, so the order of the writer calls is
 * the order of the generated code.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Text;
using Galveto.MessagePack.SourceGenerators.PropertyTrie;

namespace Galveto.MessagePack.SourceGenerators.Generators;

public readonly partial record struct Read : ITypeInfoVisitor<ValueTuple>, IEquatable<Read>
{
    /// <summary>
    /// Generates the reader for a single case. A fast path matches the whole expected header with
    /// one Match call, then the fields are read into locals field0, field1 and so on, and value is
    /// built. A no-inlining local function re-checks the header piece by piece when the fast path
    /// fails. For example, two fields and the name "Some" give an expected header of a 3-element
    /// fixarray byte, a fixstr byte of length 4 and the four name bytes.
    /// </summary>
    private void FSharpUnionWithSingleCase(int fieldCount, FSharpUnionTypeInfo.Case @case)
    {
        // The first array element is the case name or tag, so a case with 2 fields is a 3-element
        // array.
        var arrayHeader = fieldCount + 1;
        var caseNameUtf8Bytes = Encoding.UTF8.GetBytes(@case.Name);

        // Collects byte expressions as strings, which BytesExpression joins into the single
        // argument passed to Match.
        var headerBytes = new List<string>();
        arrayHeader.AddArrayHeaderBytes(headerBytes);
        if (FSharpUnionsWithCaseNames)
        {
            caseNameUtf8Bytes.Length.AddStrHeaderBytes(headerBytes);
            caseNameUtf8Bytes.AddBytes(headerBytes);
        }
        else
        {
            // In tag mode the only case has tag 0, and the fallback emitted below also rejects any
            // other tag.
            0u.AddUInt32Bytes(headerBytes); /* Union tag */
        }
        var bytes = headerBytes.BytesExpression();

        // When the exact shortest encoding does not match, the fallback accepts the same header
        // written in a wider encoding and validates each part separately.
        writer.WriteLine($$"""if (!reader.Match({{bytes}}))""");
        using (writer.Indent(
                   $$"""{""",
                   $$"""}"""
               ))
        {
            writer.WriteLine("""EnsureHeaderNonCanonical(ref reader);""");
        }

        writer.WriteEmptyLine();

        // Locals are numbered in field declaration order, and the construction below relies on
        // that same numbering.
        var fieldIndex = 0;

        foreach (var field in @case.Fields.Array)
        {
            var typeInfo = field.Value;
            // Nullable reference fields start as null and are read only when the next element does
            // not match Nil, so a nil leaves the local null.
            if (typeInfo.IsNullableReferenceType)
            {
                writer.WriteLine($$"""{{typeInfo.FullyQualifiedName}} field{{fieldIndex}} = null;""");
                writer.WriteEmptyLine();

                writer.WriteLine("""if (!reader.Match(global::Galveto.MessagePack.MessagePackTypes.Nil))""");
                using (writer.Indent(
                           $$"""{""",
                           $$"""}"""
                       ))
                {
                    writer.WriteLine($$"""{{nameof(Read)}}(ref reader, out field{{fieldIndex}});""");
                }
            }
            else
            {
                // Non-nullable fields are declared inline through the out variable of the
                // generated Read call.
                writer.WriteLine($$"""{{nameof(Read)}}(ref reader, out {{typeInfo.FullyQualifiedName}} field{{fieldIndex}});""");
            }

            writer.WriteEmptyLine();

            fieldIndex++;
        }

        var fieldsCount = @case.Fields.Array.Length;

        // A case without fields is reached as a static member named after the case, so no call is
        // generated; otherwise the NewX factory receives field0 to fieldN-1 in order.
        if (fieldsCount == 0)
        {
            writer.WriteLine($$"""value = {{type.FullyQualifiedName}}.{{@case.Name}};""");
        }
        else
        {
            writer.WriteEmptyLine();

            writer.WriteLine($$"""value =""");
            using (writer.Indent())
            using (writer.Indent(
                   $$"""{{type.FullyQualifiedName}}.New{{@case.Name}}(""",
                   $$""");"""
            ))
            {
                // Writing field0 first means every later field is preceded by a comma and a line
                // break; the final WriteLine puts the closing ); on its own line.
                writer.Write($$"""field0""");
                for (var fieldIndexInDeclarationTuple = 1; fieldIndexInDeclarationTuple < fieldsCount; fieldIndexInDeclarationTuple++)
                {
                    writer.WriteLine(",");
                    writer.Write($$"""field{{fieldIndexInDeclarationTuple}}""");
                }
                writer.WriteLine();
            }
        }

        writer.WriteEmptyLine();
        writer.WriteEmptyLine();
        // The header fallback is emitted after the main body as a static local function, kept out
        // of line because it only runs when the fast Match fails.
        WriteNoInliningHint();
        writer.WriteLine("""static void EnsureHeaderNonCanonical(ref global::Galveto.MessagePack.MessagePackBinaryReader reader)""");
        using (writer.Indent(
                   $$"""{""",
                   $$"""}"""
               ))
        {
            var ensureHeaderNonCanonicalInvocation = new List<string>();

            string plainHeaderEnsureCall;
            // The array header form follows from arrayHeader: up to 15 uses a fixarray byte ORed
            // with the length, up to 65535 an Array16 marker plus two length bytes, and anything
            // larger an Array32 marker plus four bytes. A length of 3, for instance, yields
            // FixArrayFirst | 3.
            switch (arrayHeader)
            {
                case <= 0b1111:
                    ensureHeaderNonCanonicalInvocation.Add(
                        $$"""global::Galveto.MessagePack.MessagePackTypes.FixArrayFirst | {{arrayHeader}}""");
                    plainHeaderEnsureCall = $$"""global::Galveto.MessagePack.MessagePackHelpersEnsure.ArrayLengthNonCanonical(ref reader, {{arrayHeader}});""";
                    break;
                case <= ushort.MaxValue:
                    ensureHeaderNonCanonicalInvocation.Add(
                        """global::Galveto.MessagePack.MessagePackTypes.Array16""");
                    ((ushort)arrayHeader).AddBytesForUInt16(ensureHeaderNonCanonicalInvocation);
                    plainHeaderEnsureCall = $$"""global::Galveto.MessagePack.MessagePackHelpersEnsure.Array16LengthNonCanonical(ref reader, {{arrayHeader}});""";
                    break;
                default:
                    ensureHeaderNonCanonicalInvocation.Add(
                        """global::Galveto.MessagePack.MessagePackTypes.Array32""");
                    ((uint)arrayHeader).AddBytesForUInt32(ensureHeaderNonCanonicalInvocation);
                    plainHeaderEnsureCall = $$"""global::Galveto.MessagePack.MessagePackHelpersThrow.ElementNotArrayOfLength({{arrayHeader}});""";
                    break;
            }

            var invocationBytesExpression = ensureHeaderNonCanonicalInvocation.BytesExpression();
            writer.WriteLine($$"""if (!reader.Match({{invocationBytesExpression}}))""");
            using (writer.Indent(
                       $$"""{""",
                       $$"""}"""
                   ))
            {
                writer.WriteLine($$"""{{plainHeaderEnsureCall}}""");
            }
            writer.WriteEmptyLine();

            // With case names the string header is checked in the same two steps: first its length
            // marker in shortest or wider form, then the exact UTF-8 name bytes.
            if (FSharpUnionsWithCaseNames)
            {
                var ensureCaseNameUtf8NonCanonicalInvocation = new List<string>();

                string plainCaseNameEnsureCall;
                // Fixstr holds up to 31 bytes, str8 up to 255 with one length byte, str16 up to
                // 65535, and str32 anything larger. "Some" is 4 bytes, so it gives FixStrFirst |
                // 4.
                switch (caseNameUtf8Bytes.Length)
                {
                    case <= 0b11111:
                        ensureCaseNameUtf8NonCanonicalInvocation.Add(
                            $$"""global::Galveto.MessagePack.MessagePackTypes.FixStrFirst | {{caseNameUtf8Bytes.Length}}""");
                        plainCaseNameEnsureCall = $$"""global::Galveto.MessagePack.MessagePackHelpersEnsure.StrLengthNonCanonical(ref reader, {{caseNameUtf8Bytes.Length}});""";
                        break;
                    case <= byte.MaxValue:
                        ensureCaseNameUtf8NonCanonicalInvocation.Add(
                            """global::Galveto.MessagePack.MessagePackTypes.Str8""");
                        ensureCaseNameUtf8NonCanonicalInvocation.Add(
                            $$"""{{caseNameUtf8Bytes.Length}}""");
                        plainCaseNameEnsureCall = $$"""global::Galveto.MessagePack.MessagePackHelpersEnsure.Str8LengthNonCanonical(ref reader, {{caseNameUtf8Bytes.Length}});""";
                        break;
                    case <= ushort.MaxValue:
                        ensureCaseNameUtf8NonCanonicalInvocation.Add(
                            """global::Galveto.MessagePack.MessagePackTypes.Str16""");
                        ((ushort)caseNameUtf8Bytes.Length).AddBytesForUInt16(ensureCaseNameUtf8NonCanonicalInvocation);
                        plainCaseNameEnsureCall = $$"""global::Galveto.MessagePack.MessagePackHelpersEnsure.Str16LengthNonCanonical(ref reader, {{caseNameUtf8Bytes.Length}});""";
                        break;
                    default:
                        ensureCaseNameUtf8NonCanonicalInvocation.Add(
                            """global::Galveto.MessagePack.MessagePackTypes.Str32""");
                        ((uint)caseNameUtf8Bytes.Length).AddBytesForUInt32(ensureCaseNameUtf8NonCanonicalInvocation);
                        plainCaseNameEnsureCall = $$"""global::Galveto.MessagePack.MessagePackHelpersEnsure.Str32LengthNonCanonical(ref reader, {{caseNameUtf8Bytes.Length}});""";
                        break;
                }

                var ensureCaseNameUtf8NonCanonicalInvocationBytesExpression = ensureCaseNameUtf8NonCanonicalInvocation.BytesExpression();
                writer.WriteLine($$"""if (!reader.Match({{ensureCaseNameUtf8NonCanonicalInvocationBytesExpression}}))""");
                using (writer.Indent(
                           $$"""{""",
                           $$"""}"""
                       ))
                {
                    writer.WriteLine($$"""{{plainCaseNameEnsureCall}}""");
                }
                writer.WriteEmptyLine();

                var caseNameUtf8BytesInArray = new List<string>();
                caseNameUtf8Bytes.AddBytes(caseNameUtf8BytesInArray);
                var caseNameUtf8BytesInArrayExpression = caseNameUtf8BytesInArray.BytesExpression();
                // The name bytes have only one encoding, so a mismatch here is an error rather
                // than a wider form.
                writer.WriteLine($$"""if (!reader.Match({{caseNameUtf8BytesInArrayExpression}}))""");
                using (writer.Indent(
                           $$"""{""",
                           $$"""}"""
                       ))
                {
                    writer.WriteLine("throw new();");
                }
            }
            else
            {
                // In tag mode the tag is read as an unsigned integer of any width: a positive
                // fixint byte is the value itself and other markers go through LargerUint. Any tag
                // other than 0 throws.
                writer.WriteLine("""
                var type = reader.ReadByte();
                """);
                writer.WriteEmptyLine();

                writer.WriteLine($$"""
                var tag =
                """);
                using (writer.Indent())
                {
                    writer.WriteLine("""(type & global::Galveto.MessagePack.MessagePackTypes.PositiveFixIntTypeMask) == global::Galveto.MessagePack.MessagePackTypes.PositiveFixIntFirst""");
                    using (writer.Indent())
                    {
                        writer.WriteLine($$"""? type""");
                        writer.WriteLine(""": global::Galveto.MessagePack.MessagePackHelpersRead.LargerUint(ref reader, type);""");
                    }
                }

                writer.WriteEmptyLine();

                writer.WriteLine("""if (tag != 0)""");

                using (writer.Indent(
                           $$"""{""",
                           $$"""}"""
                       ))
                {
                    writer.WriteLine("""throw new();""");
                }
            }
        }
    }

    /// <summary>
    /// Handles cases that all share the same field count, so the array header is fixed. It is
    /// matched with the same shortest-then-fallback scheme, emitted inline here rather than in a
    /// local function, before FSharpUnionCaseGroup decides which case it is.
    /// </summary>
    private void FSharpUnionWithSingleCaseGroup(int fieldCount, ImmutableArray<KeyValuePair<int, FSharpUnionTypeInfo.Case>> caseGroup)
    {
        var arrayHeader = fieldCount + 1;

        var ensureHeaderNonCanonicalInvocation = new List<string>();

        string plainHeaderEnsureCall;
        // The thresholds match those of the single-case fallback, but here the Array32 form falls
        // back to Array32LengthNonCanonical.
        switch (arrayHeader)
        {
            case <= 0b1111:
                ensureHeaderNonCanonicalInvocation.Add(
                    $$"""global::Galveto.MessagePack.MessagePackTypes.FixArrayFirst | {{arrayHeader}}""");
                plainHeaderEnsureCall = $$"""global::Galveto.MessagePack.MessagePackHelpersEnsure.ArrayLengthNonCanonical(ref reader, {{arrayHeader}});""";
                break;
            case <= ushort.MaxValue:
                ensureHeaderNonCanonicalInvocation.Add(
                    """global::Galveto.MessagePack.MessagePackTypes.Array16""");
                ((ushort)arrayHeader).AddBytesForUInt16(ensureHeaderNonCanonicalInvocation);
                plainHeaderEnsureCall = $$"""global::Galveto.MessagePack.MessagePackHelpersEnsure.Array16LengthNonCanonical(ref reader, {{arrayHeader}});""";
                break;
            default:
                ensureHeaderNonCanonicalInvocation.Add(
                    """global::Galveto.MessagePack.MessagePackTypes.Array32""");
                ((uint)arrayHeader).AddBytesForUInt32(ensureHeaderNonCanonicalInvocation);
                plainHeaderEnsureCall = $$"""global::Galveto.MessagePack.MessagePackHelpersEnsure.Array32LengthNonCanonical(ref reader, {{arrayHeader}});""";
                break;
        }

        var invocationBytesExpression = ensureHeaderNonCanonicalInvocation.BytesExpression();
        writer.WriteLine($$"""if (!reader.Match({{invocationBytesExpression}}))""");
        using (writer.Indent(
                   $$"""{""",
                   $$"""}"""
               ))
        {
            writer.WriteLine($$"""{{plainHeaderEnsureCall}}""");
        }
        writer.WriteEmptyLine();

        FSharpUnionCaseGroup(caseGroup);
    }

    /// <summary>
    /// Handles cases spread over several field counts. The emitted code reads the array length,
    /// switches on it to a static local function ReadForFieldCountOfN per field count, and those
    /// functions follow the switch, each dispatching within its group through FSharpUnionCaseGroup.
    /// A length matching no group throws.
    /// </summary>
    private void FSharpUnionWithMultiCaseGroup(ImmutableArray<KeyValuePair<int, ImmutableArray<KeyValuePair<int, FSharpUnionTypeInfo.Case>>>> casesByFieldCounts)
    {
        // Keys are field counts, so Key < 15 means an array length of at most 15, which fits a
        // fixarray, and Key < 65535 means the length fits Array16. These flags decide which arms
        // the length reader needs.
        var arraysUnder15FieldCounts = casesByFieldCounts.All(static pair => pair.Key < 0b1111);
        var hasArraysUnder15FieldCounts = casesByFieldCounts.Any(static pair => pair.Key < 0b1111);
        var hasArraysUnder65535FieldCounts = casesByFieldCounts.Any(static pair => pair.Key < ushort.MaxValue);

        writer.WriteLine("""
        var type = reader.ReadByte();
        """);
        writer.WriteEmptyLine();

        writer.WriteLine($$"""var length =""");
        using (writer.Indent())
        {
            // When every length fits a fixarray, a ternary is enough: the low bits of a fixarray
            // byte give the length, and any other marker is left to LargerArrayLength.
            if (arraysUnder15FieldCounts)
            {
                writer.WriteLine("""(type & global::Galveto.MessagePack.MessagePackTypes.FixArrayTypeMask) == global::Galveto.MessagePack.MessagePackTypes.FixArrayFirst""");
                using (writer.Indent())
                {
                    writer.WriteLine("""? type & global::Galveto.MessagePack.MessagePackTypes.FixArrayValueMask""");
                    writer.WriteLine(""": global::Galveto.MessagePack.MessagePackHelpersRead.LargerArrayLength(ref reader, type);""");
                }
            }
            else
            {
                // Otherwise a switch expression over the type byte is emitted, leaving out the
                // fixarray and Array16 arms when no group could use them. Array32 is always kept,
                // and any other marker throws.
                writer.WriteLine($$"""type switch""");
                using (writer.Indent(
                           $$"""{""",
                           $$"""};"""
                       ))
                {
                    if (hasArraysUnder15FieldCounts)
                    {
                        // A discard-like { } pattern with a when guard is needed because fixarray
                        // covers a range of byte values rather than one constant.
                        writer.WriteLine($$"""{ }""");
                        using (writer.Indent())
                        {
                            writer.WriteLine("""when (type & global::Galveto.MessagePack.MessagePackTypes.FixArrayTypeMask) ==""");
                            using (writer.Indent())
                            {
                                writer.WriteLine("""global::Galveto.MessagePack.MessagePackTypes.FixArrayFirst =>""");
                            }
                        }
                        using (writer.Indent())
                        {
                            writer.WriteLine("""unchecked((int)(type & global::Galveto.MessagePack.MessagePackTypes.FixArrayValueMask)),""");
                        }
                    }
                    if (hasArraysUnder65535FieldCounts)
                    {
                        writer.WriteLine("""global::Galveto.MessagePack.MessagePackTypes.Array16 =>""");
                        using (writer.Indent())
                        {
                            writer.WriteLine("""unchecked((int)reader.ReadUshort()),""");
                        }
                    }
                    writer.WriteLine("""global::Galveto.MessagePack.MessagePackTypes.Array32 =>""");
                    using (writer.Indent())
                    {
                        // The checked cast makes a 32-bit length above int.MaxValue throw instead
                        // of wrapping to a negative length.
                        writer.WriteLine("""checked((int)reader.ReadUint()),""");
                    }
                    writer.WriteLine("""
                    _ =>
                    """);
                    using (writer.Indent())
                    {
                        writer.WriteLine("""throw new()""");
                    }
                }
            }
        }

        writer.WriteEmptyLine();

        writer.WriteLine("""switch (length)""");
        using (writer.Indent(
                   $$"""{""",
                   $$"""}"""
               ))
        {
            foreach (var pair in casesByFieldCounts)
            {
                var fieldsCount = pair.Key;
                // The switch compares against the array length, so field count 2 gives the arm
                // case 3:.
                var caseValue = 1 + fieldsCount;

                writer.WriteLine($$"""case {{caseValue}}:""");
                using (writer.Indent(
                           $$"""{""",
                           $$"""}"""
                       ))
                {
                    writer.WriteLine($$"""ReadForFieldCountOf{{fieldsCount}}(ref reader, out value);""");
                    writer.WriteEmptyLine();
                    writer.WriteLine("""return;""");
                }
                writer.WriteEmptyLine();
            }
            writer.WriteLine("""default:""");
            using (writer.Indent(
                       $$"""{""",
                       $$"""}"""
                   ))
            {
                writer.WriteLine("""throw new();""");
            }
        }

        // C# allows local functions after the code that calls them, so each group's reader is
        // emitted after the dispatch switch.
        foreach (var pair in casesByFieldCounts)
        {
            var fieldsCount = pair.Key;
            var subCaseGroup = pair.Value;

            writer.WriteEmptyLine();
            writer.WriteEmptyLine();
            WriteNoInliningHint();
            writer.WriteLine($$"""static void ReadForFieldCountOf{{fieldsCount}}(ref global::Galveto.MessagePack.MessagePackBinaryReader reader, out {{type.FullyQualifiedName}} value)""");
            using (writer.Indent(
                       $$"""{""",
                       $$"""}"""
                   ))
            {
                FSharpUnionCaseGroup(subCaseGroup);
            }
        }
    }

    /// <summary>
    /// Selects how the case identifier is read; both paths end with the generated code handed to
    /// FSharpUnionTagMatch for this group.
    /// </summary>
    private void FSharpUnionCaseGroup(ImmutableArray<KeyValuePair<int, FSharpUnionTypeInfo.Case>> caseGroup)
    {
        if (FSharpUnionsWithCaseNames)
        {
            FSharpUnionCaseGroupWithCaseName(caseGroup);
        }
        else
        {
            FSharpUnionCaseGroupWithTag(caseGroup);
        }
    }

    /// <summary>
    /// Reads the leading tag as an unsigned integer into tag, taking a positive fixint byte as-is
    /// and wider forms through LargerUint, then emits the case selection through
    /// FSharpUnionTagMatch.
    /// </summary>
    private void FSharpUnionCaseGroupWithTag(ImmutableArray<KeyValuePair<int, FSharpUnionTypeInfo.Case>> caseGroup)
    {
        writer.WriteLine("""
        var type = reader.ReadByte();
        """);
        writer.WriteEmptyLine();

        writer.WriteLine($$"""
        var tag =
        """);
        using (writer.Indent())
        {
            writer.WriteLine("""(type & global::Galveto.MessagePack.MessagePackTypes.PositiveFixIntTypeMask) == global::Galveto.MessagePack.MessagePackTypes.PositiveFixIntFirst""");
            using (writer.Indent())
            {
                writer.WriteLine($$"""? type""");
                writer.WriteLine(""": global::Galveto.MessagePack.MessagePackHelpersRead.LargerUint(ref reader, type);""");
            }
        }

        writer.WriteEmptyLine();

        FSharpUnionTagMatch(caseGroup);
    }

    /// <summary>
    /// Turns the leading case name into a numeric tag. The name length comes from the string
    /// header, the bytes are obtained as a span, and a nested switch built from a trie of the
    /// group's names maps them to the number the trie stores for each name, or to -1 when nothing
    /// matches. FSharpUnionTagMatch then works on that tag.
    /// </summary>
    private void FSharpUnionCaseGroupWithCaseName(ImmutableArray<KeyValuePair<int, FSharpUnionTypeInfo.Case>> caseGroup)
    {
        writer.WriteLine("""
        var type = reader.ReadByte();
        """);
        writer.WriteEmptyLine();

        writer.WriteLine("""var caseNameBytesLength =""");
        using (writer.Indent())
        {
            writer.WriteLine("""(type & global::Galveto.MessagePack.MessagePackTypes.FixStrTypeMask) == global::Galveto.MessagePack.MessagePackTypes.FixStrFirst""");
            using (writer.Indent())
            {
                writer.WriteLine("""? type & global::Galveto.MessagePack.MessagePackTypes.FixStrValueMask""");
                writer.WriteLine(""": global::Galveto.MessagePack.MessagePackHelpersRead.LargerStrLength(ref reader, type);""");
            }
        }

        writer.WriteEmptyLine();

        // The trie is built from each case's key and name; its top-level keys are the lengths that
        // the generated switch compares with caseNameBytesLength.
        var stringsTrie = PropertyTrieBuilder.Build(caseGroup.Select(static kvp => new KeyValuePair<int, string>(kvp.Key, kvp.Value.Name)));

        // An empty case group leaves no lengths, and Max then throws InvalidOperationException.
        var maxLength = stringsTrie.Items.Dictionary.Max(static pair => pair.Key);

        // Recursively writes one trie node. A branch switches on the byte at its Index and
        // recurses into each child; a leaf compares the whole span with each remaining name's
        // UTF-8 literal. Both end in a -1 default and close with }, because they sit inside an
        // enclosing switch-expression arm. Children and names are sorted so that repeated runs
        // emit identical text.
        void WriteCaseTrieNode(IndentedTextWriter writer, IPropertyTrieForLength node)
        {
            switch (node)
            {
                case PropertyTrieBranch branch:
                    writer.WriteLine($$"""caseNameBytes[{{branch.Index}}] switch""");
                    using (writer.Indent(
                               $$"""{""",
                               $$"""},"""
                           ))
                    {
                        foreach (var trieKvp in branch.Values.Dictionary.OrderBy(static pair => pair.Key))
                        {
                            writer.WriteLine($$"""{{trieKvp.Key}} =>""");
                            using (writer.Indent())
                            {
                                WriteCaseTrieNode(writer, trieKvp.Value);
                            }
                        }
                        writer.WriteLine("""
                        _ =>
                        """);
                        using (writer.Indent())
                        {
                            writer.WriteLine($$"""-1""");
                        }
                    }
                    break;

                case PropertyTrieLeaf leaf:
                    writer.WriteLine($$"""caseNameBytes switch""");
                    using (writer.Indent(
                               $$"""{""",
                               $$"""},"""
                           ))
                    {
                        foreach (var trieValue in leaf.Values.HashSet.OrderBy(static value => value.Name))
                        {
                            writer.WriteLine($$"""var name when global::System.MemoryExtensions.SequenceEqual(name, "{{trieValue.Name}}"u8) =>""");
                            using (writer.Indent())
                            {
                                writer.WriteLine($$"""{{trieValue.Index}},""");
                            }
                        }
                        writer.WriteLine("""
                        _ =>
                        """);
                        using (writer.Indent())
                        {
                            writer.WriteLine($$"""-1""");
                        }
                    }
                    break;

                default:
                    // Only branch and leaf nodes are expected from the trie.
                    throw new InvalidOperationException("This should be unreachable.");
            }
        }

        IDisposable? caseNameBytesArrayIndentation = null;

        // Names up to 256 bytes fit a 256-byte stackalloc buffer, while longer ones rent from
        // ArrayPool, which needs a try/finally to return the array. If the copy path runs with an
        // incoming length larger than the buffer, the emitted Slice throws.
        if (maxLength > 256)
        {
            writer.WriteLine($$"""var caseNameArray = global::System.Buffers.ArrayPool<byte>.Shared.Rent({{maxLength}});""");
            writer.WriteEmptyLine();

            writer.WriteLine($$"""try""");
            // The try block's indentation stays open so that everything up to
            // FSharpUnionTagMatch's output lands inside it; it is closed further down.
            caseNameBytesArrayIndentation = writer.Indent(
                $$"""{""",
                $$"""}"""
            );

            writer.WriteLine("""var caseNameBuffer = caseNameArray.AsSpan();""");
            writer.WriteEmptyLine();
        }
        else
        {
            writer.WriteLine("""scoped Span<byte> caseNameBuffer = stackalloc byte[256];""");
            writer.WriteEmptyLine();
        }

        writer.WriteLine("""scoped ReadOnlySpan<byte> caseNameBytes;""");
        writer.WriteEmptyLine();

        // When TryRead cannot supply the bytes as a span, they are copied into the front of
        // caseNameBuffer, and caseNameBytes refers to that copy instead.
        writer.WriteLine("""if (!reader.TryRead(caseNameBytesLength, out caseNameBytes))""");
        using (writer.Indent(
                   $$"""{""",
                   $$"""}"""
               ))
        {
            writer.WriteLine("""var copyBuffer = caseNameBuffer.Slice(0, caseNameBytesLength);""");
            writer.WriteLine("""reader.CopyTo(copyBuffer);""");
            writer.WriteLine("""caseNameBytes = copyBuffer;""");
        }

        writer.WriteEmptyLine();

        writer.WriteLine("""var tag =""");
        using (writer.Indent())
        {
            writer.WriteLine("""caseNameBytesLength switch""");
            using (writer.Indent(
                       $$"""{""",
                       $$"""};"""
                   ))
            {
                // Outer arms select by length first, so a name of another length never reaches a
                // byte comparison; a 4-byte input, for instance, only enters the 4 arm.
                foreach (var trieKvp in stringsTrie.Items.Dictionary)
                {
                    writer.WriteLine($$"""{{trieKvp.Key}} =>""");
                    using (writer.Indent())
                    {
                        WriteCaseTrieNode(writer, trieKvp.Value);
                    }
                }
                writer.WriteLine("""
                _ =>
                """);
                using (writer.Indent())
                {
                    writer.WriteLine($$"""-1""");
                }
            }
        }

        writer.WriteEmptyLine();

        FSharpUnionTagMatch(caseGroup);

        // Disposing the stored indentation writes the try block's closing brace, which must come
        // before the finally clause that returns the rented array.
        if (caseNameBytesArrayIndentation is not null)
        {
            using (caseNameBytesArrayIndentation)
            { }

            writer.WriteLine($$"""finally""");
            using (writer.Indent(
                       $$"""{""",
                       $$"""}"""
                   ))
            {
                writer.WriteLine("""global::System.Buffers.ArrayPool<byte>.Shared.Return(caseNameArray);""");
            }
        }
    }
}
