using System;
using System.CodeDom.Compiler;

namespace Galveto.MessagePack.SourceGenerators.Generators;

public readonly partial record struct Read : ITypeInfoVisitor<ValueTuple>, IEquatable<Read>
{
    /// <summary>
    /// The elements are read as an array and passed to ImmutableSortedSet.Create, which orders them
    /// by the default comparer and drops duplicates, so the order on the wire does not matter.
    /// </summary>
    public ValueTuple VisitImmutableSortedSet(ImmutableSortedSetTypeInfo typeInfo) =>
        ReadThrough($"{typeInfo.Element.FullyQualifiedName}[]", "global::System.Collections.Immutable.ImmutableSortedSet.Create(read)");


    // A stack is written from its top down, so its items are pushed back in reverse.
    public ValueTuple VisitImmutableStack(ImmutableStackTypeInfo typeInfo) =>
        ReadThrough($"{typeInfo.Element.FullyQualifiedName}[]", "global::System.Collections.Immutable.ImmutableStack.CreateRange(global::System.Linq.Enumerable.Reverse(read))");


    /// <summary>
    /// The interface value is backed by a List&lt;T&gt;, so callers receive a mutable list behind
    /// the interface.
    /// </summary>
    public ValueTuple VisitInterfaceCollection(InterfaceCollectionTypeInfo typeInfo)
    {
        WriteAggressiveInliningHint();

        using var _ = WriteMethodAndIndentation();

        // Overload resolution on the out parameter's type selects the Read method for List<T>;
        // this body does no element decoding of its own.
        writer.WriteLine($"Read(ref reader, out global::System.Collections.Generic.List<{typeInfo.Element.FullyQualifiedName}> list);");
        writer.WriteEmptyLine();

        writer.WriteLine("value = list;");

        return default;
    }


    /// <summary>
    /// The Dictionary that is read already satisfies the interface, so read is assigned as it is,
    /// with no copy.
    /// </summary>
    public ValueTuple VisitInterfaceDictionary(InterfaceDictionaryTypeInfo typeInfo) =>
        ReadThrough($"global::System.Collections.Generic.Dictionary<{typeInfo.Key.FullyQualifiedName}, {typeInfo.Value.FullyQualifiedName}>", "read");


    /// <summary>
    /// A plain array is enough to back an enumerable, so no list is built.
    /// </summary>
    public ValueTuple VisitInterfaceEnumerable(InterfaceEnumerableTypeInfo typeInfo)
    {
        WriteAggressiveInliningHint();

        using var _ = WriteMethodAndIndentation();

        writer.WriteLine($"Read(ref reader, out {typeInfo.Element.FullyQualifiedName}[] array);");
        writer.WriteEmptyLine();

        writer.WriteLine("value = array;");

        return default;
    }


    /// <summary>
    /// Duplicate keys have already been resolved by the Dictionary read, and ToImmutableDictionary
    /// then copies its entries into the immutable form.
    /// </summary>
    public ValueTuple VisitInterfaceImmutableDictionary(InterfaceImmutableDictionaryTypeInfo typeInfo) =>
        ReadThrough($"global::System.Collections.Generic.Dictionary<{typeInfo.Key.FullyQualifiedName}, {typeInfo.Value.FullyQualifiedName}>", "global::System.Collections.Immutable.ImmutableDictionary.ToImmutableDictionary(read)");


    /// <summary>
    /// ImmutableList has its own Read overload, so it is read directly and no conversion is
    /// emitted.
    /// </summary>
    public ValueTuple VisitInterfaceImmutableList(InterfaceImmutableListTypeInfo typeInfo)
    {
        WriteAggressiveInliningHint();

        using var _ = WriteMethodAndIndentation();

        writer.WriteLine($"Read(ref reader, out global::System.Collections.Immutable.ImmutableList<{typeInfo.Element.FullyQualifiedName}> list);");
        writer.WriteEmptyLine();

        writer.WriteLine("value = list;");

        return default;
    }


    /// <summary>
    /// ImmutableQueue.Create enqueues in array order, so the first element read becomes the first
    /// one dequeued.
    /// </summary>
    public ValueTuple VisitInterfaceImmutableQueue(InterfaceImmutableQueueTypeInfo typeInfo) =>
        ReadThrough($"{typeInfo.Element.FullyQualifiedName}[]", "global::System.Collections.Immutable.ImmutableQueue.Create(read)");


    public ValueTuple VisitInterfaceImmutableSet(InterfaceImmutableSetTypeInfo typeInfo)
    {
        WriteAggressiveInliningHint();

        using var _ = WriteMethodAndIndentation();

        writer.WriteLine($"Read(ref reader, out global::System.Collections.Immutable.ImmutableHashSet<{typeInfo.Element.FullyQualifiedName}> set);");
        writer.WriteEmptyLine();

        writer.WriteLine("value = set;");

        return default;
    }


    /// <summary>
    /// CreateRange pushes in sequence, which leaves the last item pushed on top; reversing a read
    /// of [3, 2, 1] gives [1, 2, 3], so 3 is pushed last and ends up back on top.
    /// </summary>
    public ValueTuple VisitInterfaceImmutableStack(InterfaceImmutableStackTypeInfo typeInfo) =>
        ReadThrough($"{typeInfo.Element.FullyQualifiedName}[]", "global::System.Collections.Immutable.ImmutableStack.CreateRange(global::System.Linq.Enumerable.Reverse(read))");


    /// <summary>
    /// IList&lt;T&gt; needs indexed mutation, which rules out an array and leads to List&lt;T&gt;.
    /// </summary>
    public ValueTuple VisitInterfaceList(InterfaceListTypeInfo typeInfo)
    {
        WriteAggressiveInliningHint();

        using var _ = WriteMethodAndIndentation();

        writer.WriteLine($"Read(ref reader, out global::System.Collections.Generic.List<{typeInfo.Element.FullyQualifiedName}> list);");
        writer.WriteEmptyLine();

        writer.WriteLine("value = list;");

        return default;
    }


    /// <summary>
    /// Read-only collection interfaces are met by an array, which is the cheapest concrete form to
    /// read.
    /// </summary>
    public ValueTuple VisitInterfaceReadOnlyCollection(InterfaceReadOnlyCollectionTypeInfo typeInfo)
    {
        WriteAggressiveInliningHint();

        using var _ = WriteMethodAndIndentation();

        writer.WriteLine($"Read(ref reader, out {typeInfo.Element.FullyQualifiedName}[] array);");
        writer.WriteEmptyLine();

        writer.WriteLine("value = array;");

        return default;
    }


    public ValueTuple VisitInterfaceReadOnlyDictionary(InterfaceReadOnlyDictionaryTypeInfo typeInfo) =>
        ReadThrough($"global::System.Collections.Generic.Dictionary<{typeInfo.Key.FullyQualifiedName}, {typeInfo.Value.FullyQualifiedName}>", "read");


    /// <summary>
    /// An array provides the indexer that IReadOnlyList&lt;T&gt; requires.
    /// </summary>
    public ValueTuple VisitInterfaceReadOnlyList(InterfaceReadOnlyListTypeInfo typeInfo)
    {
        WriteAggressiveInliningHint();

        using var _ = WriteMethodAndIndentation();

        writer.WriteLine($"Read(ref reader, out {typeInfo.Element.FullyQualifiedName}[] array);");
        writer.WriteEmptyLine();

        writer.WriteLine("value = array;");

        return default;
    }


    /// <summary>
    /// HashSet&lt;T&gt; implements IReadOnlySet&lt;T&gt;, so the same backing type serves here and
    /// in VisitInterfaceSet.
    /// </summary>
    public ValueTuple VisitInterfaceReadOnlySet(InterfaceReadOnlySetTypeInfo typeInfo)
    {
        WriteAggressiveInliningHint();

        using var _ = WriteMethodAndIndentation();

        writer.WriteLine($"Read(ref reader, out global::System.Collections.Generic.HashSet<{typeInfo.Element.FullyQualifiedName}> set);");
        writer.WriteEmptyLine();

        writer.WriteLine("value = set;");

        return default;
    }


    public ValueTuple VisitInterfaceSet(InterfaceSetTypeInfo typeInfo)
    {
        WriteAggressiveInliningHint();

        using var _ = WriteMethodAndIndentation();

        writer.WriteLine($"Read(ref reader, out global::System.Collections.Generic.HashSet<{typeInfo.Element.FullyQualifiedName}> set);");
        writer.WriteEmptyLine();

        writer.WriteLine("value = set;");

        return default;
    }


    /// <summary>
    /// No inlining hint is written for this method, unlike the delegating visitors.
    /// </summary>
    public ValueTuple VisitKeyValuePair(KeyValuePairTypeInfo typeInfo)
    {
        using var _ = WriteMethodAndIndentation();

        // A MessagePack fixarray header carries its count in the low four bits, so OR-ing 2 into
        // FixArrayFirst gives the one-byte header for a two-element array; any other header is
        // passed to the Ensure helper along with the expected count of 2.
        writer.WriteLine("if (!reader.Match(global::Galveto.MessagePack.MessagePackTypes.FixArrayFirst | 2))");
        using (writer.Indent("{", "}"))
        {
            writer.WriteLine("global::Galveto.MessagePack.MessagePackHelpersEnsure.ArrayLengthNonCanonical(ref reader, 2);");
        }
        writer.WriteEmptyLine();

        // The key is read before the value, matching their positions in the two-element array.
        writer.WriteLine($"Read(ref reader, out {typeInfo.Key.FullyQualifiedName} itemKey);");
        writer.WriteLine($"Read(ref reader, out {typeInfo.Value.FullyQualifiedName} itemValue);");
        writer.WriteEmptyLine();

        // type holds the target type, which is built here through its key/value constructor.
        writer.WriteLine($"value = new {type.FullyQualifiedName}(itemKey, itemValue);");

        return default;
    }


    public ValueTuple VisitLinkedList(LinkedListTypeInfo typeInfo)
    {
        using var _ = WriteMethodAndIndentation();

        // The header byte is read once and then used both to test for the fixarray form and to
        // select the longer length forms.
        writer.WriteLine("var type = reader.ReadByte();");
        writer.WriteEmptyLine();

        writer.WriteLine("var length =");
        using (writer.Indent())
        {
            // If the masked high bits equal the fixarray prefix, the count is stored in the byte
            // itself; for example, a header of 0x93 gives a length of 3, and any other byte is
            // handed to LargerArrayLength to read the following length bytes.
            writer.WriteLine("(type & global::Galveto.MessagePack.MessagePackTypes.FixArrayTypeMask) == global::Galveto.MessagePack.MessagePackTypes.FixArrayFirst");
            using (writer.Indent())
            {
                writer.WriteLine("? type & global::Galveto.MessagePack.MessagePackTypes.FixArrayValueMask");
                writer.WriteLine(": global::Galveto.MessagePack.MessagePackHelpersRead.LargerArrayLength(ref reader, type);");
            }
        }
        writer.WriteEmptyLine();

        writer.WriteLine($"var list = new {type.FullyQualifiedName}();");
        writer.WriteEmptyLine();

        // The loop counts length down to zero, so a length of 0 emits no reads and leaves the new
        // list empty.
        writer.WriteLine("while (length != 0)");
        using (writer.Indent("{", "}"))
        {
            writer.WriteLine($"Read(ref reader, out {typeInfo.Element.FullyQualifiedName} element);");
            writer.WriteEmptyLine();

            // AddLast keeps the elements in the order they appear on the wire.
            writer.WriteLine("list.AddLast(element);");
            writer.WriteEmptyLine();

            writer.WriteLine("--length;");
        }
        writer.WriteEmptyLine();

        writer.WriteLine("value = list;");

        return default;
    }


    public ValueTuple VisitList(ListTypeInfo typeInfo)
    {
        using var _ = WriteMethodAndIndentation();

        writer.WriteLine("var type = reader.ReadByte();");
        writer.WriteEmptyLine();

        writer.WriteLine("var length =");
        using (writer.Indent())
        {
            // The length is decoded the same way as in VisitLinkedList.
            writer.WriteLine("(type & global::Galveto.MessagePack.MessagePackTypes.FixArrayTypeMask) == global::Galveto.MessagePack.MessagePackTypes.FixArrayFirst");
            using (writer.Indent())
            {
                writer.WriteLine("? type & global::Galveto.MessagePack.MessagePackTypes.FixArrayValueMask");
                writer.WriteLine(": global::Galveto.MessagePack.MessagePackHelpersRead.LargerArrayLength(ref reader, type);");
            }
        }
        writer.WriteEmptyLine();

        // An empty array returns early with a capacity-0 list, skipping the loop.
        writer.WriteLine("if (length == 0)");
        using (writer.Indent("{", "}"))
        {
            writer.WriteLine($"value = new global::System.Collections.Generic.List<{typeInfo.Element.FullyQualifiedName}>(0);");
            writer.WriteEmptyLine();

            writer.WriteLine("return;");
        }
        writer.WriteEmptyLine();

        writer.WriteLine($"var list = new global::System.Collections.Generic.List<{typeInfo.Element.FullyQualifiedName}>();");
        writer.WriteEmptyLine();

        // Each iteration reads exactly one element, so the number of elements consumed matches the
        // header's count.
        writer.WriteLine("for (var i = 0; i < length; i++)");
        using (writer.Indent("{", "}"))
        {
            writer.WriteLine($"Read(ref reader, out {typeInfo.Element.FullyQualifiedName} element);");
            writer.WriteEmptyLine();

            writer.WriteLine("list.Add(element);");
        }
        writer.WriteEmptyLine();

        writer.WriteLine("value = list;");

        return default;
    }


    /// <summary>
    /// The Queue constructor enqueues the array in order, so the first element read becomes the
    /// first one dequeued.
    /// </summary>
    public ValueTuple VisitQueue(QueueTypeInfo typeInfo) =>
        ReadThrough($"{typeInfo.Element.FullyQualifiedName}[]", $"new {type.FullyQualifiedName}(read)");


    /// <summary>
    /// The entries are read into a Dictionary and then copied, and the sorted constructor orders
    /// them by key with the default comparer.
    /// </summary>
    public ValueTuple VisitSortedDictionary(SortedDictionaryTypeInfo typeInfo) =>
        ReadThrough($"global::System.Collections.Generic.Dictionary<{typeInfo.Key.FullyQualifiedName}, {typeInfo.Value.FullyQualifiedName}>", $"new {type.FullyQualifiedName}(read)");


    /// <summary>
    /// SortedList is filled from the Dictionary that was read, and keys that were already unique
    /// there stay unique.
    /// </summary>
    public ValueTuple VisitSortedList(SortedListTypeInfo typeInfo) =>
        ReadThrough($"global::System.Collections.Generic.Dictionary<{typeInfo.Key.FullyQualifiedName}, {typeInfo.Value.FullyQualifiedName}>", $"new {type.FullyQualifiedName}(read)");


    /// <summary>
    /// SortedSet orders its elements itself, so they are added as they arrive instead of passing
    /// through an array.
    /// </summary>
    public ValueTuple VisitSortedSet(SortedSetTypeInfo typeInfo)
    {
        using var _ = WriteMethodAndIndentation();

        writer.WriteLine("var type = reader.ReadByte();");
        writer.WriteEmptyLine();

        writer.WriteLine("var length =");
        using (writer.Indent())
        {
            writer.WriteLine("(type & global::Galveto.MessagePack.MessagePackTypes.FixArrayTypeMask) == global::Galveto.MessagePack.MessagePackTypes.FixArrayFirst");
            using (writer.Indent())
            {
                writer.WriteLine("? type & global::Galveto.MessagePack.MessagePackTypes.FixArrayValueMask");
                writer.WriteLine(": global::Galveto.MessagePack.MessagePackHelpersRead.LargerArrayLength(ref reader, type);");
            }
        }
        writer.WriteEmptyLine();

        writer.WriteLine($"var set = new {type.FullyQualifiedName}();");
        writer.WriteEmptyLine();

        writer.WriteLine("while (length != 0)");
        using (writer.Indent("{", "}"))
        {
            writer.WriteLine($"Read(ref reader, out {typeInfo.Element.FullyQualifiedName} element);");
            writer.WriteEmptyLine();

            // Add ignores an element the set already holds, so duplicates on the wire shrink the
            // resulting set without raising an error.
            writer.WriteLine("set.Add(element);");
            writer.WriteEmptyLine();

            writer.WriteLine("--length;");
        }
        writer.WriteEmptyLine();

        writer.WriteLine("value = set;");

        return default;
    }


    // A stack is written from its top down, so its items are pushed back in reverse.
    public ValueTuple VisitStack(StackTypeInfo typeInfo) =>
        ReadThrough($"{typeInfo.Element.FullyQualifiedName}[]", $"new {type.FullyQualifiedName}(global::System.Linq.Enumerable.Reverse(read))");


    /// <summary>
    /// Emits a read of the collection as readType, held in a local named read, whose elements
    /// valueExpression then hands to the target type.
    /// </summary>
    private ValueTuple ReadThrough(string readType, string valueExpression)
    {
        // The hint is written first so that it comes before the method that
        // WriteMethodAndIndentation opens.
        WriteAggressiveInliningHint();

        using var _ = WriteMethodAndIndentation();

        // The local must be named read, because every valueExpression passed in, such as
        // ImmutableQueue.Create(read), refers to it by that name.
        writer.WriteLine($"Read(ref reader, out {readType} read);");
        writer.WriteEmptyLine();

        // When valueExpression is simply "read", the value read is assigned unchanged, as happens
        // for the dictionary interfaces.
        writer.WriteLine($"value = {valueExpression};");

        return default;
    }
}
