/*
 * Declares UnitType and UnitAction; UnitType starts at one, which leaves zero unnamed.
 */
using Microsoft.CodeAnalysis;

namespace Galveto.MessagePack.SourceGenerators;

public enum UnitType
{
    Read = 1,
    Write = 2
}

public enum UnitAction
{
    Regular,
    WithPartial
}
