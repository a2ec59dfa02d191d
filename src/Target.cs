/*
 * Groups two content-compared maps keyed by Unit: unit info and touched-unit type info.
 */
namespace Galveto.MessagePack.SourceGenerators;

public readonly record struct Target(
    EquatableDictionary<Unit, UnitInfo> Units,
    EquatableDictionary<Unit, ITypeInfo> TouchedUnits);
