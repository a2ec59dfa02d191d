/*
 * Pairs a type description with a UnitAction, with value equality on both.
 */
namespace Galveto.MessagePack.SourceGenerators;

public readonly record struct UnitInfo(ITypeInfo TypeInfo, UnitAction Action);
