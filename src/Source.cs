/*
 * Holds targets keyed by type symbol, compared by dictionary contents.
 */
namespace Galveto.MessagePack.SourceGenerators;

public readonly record struct Source(
    EquatableDictionary<EquatableTypeSymbol, Target> Targets);
