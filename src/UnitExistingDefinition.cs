/*
 * A value-equal record struct that carries a single IsPartial flag.
 */
namespace Galveto.MessagePack.SourceGenerators;
public readonly record struct UnitExistingDefinition(bool IsPartial);
