/*
 * Adds a FullyQualifiedName property to any ISymbol, rendering it with Roslyn's fully qualified
 * display format.
 */
namespace Galveto.MessagePack.SourceGenerators;

using Microsoft.CodeAnalysis;
using static Microsoft.CodeAnalysis.SymbolDisplayFormat;
public static class TypeSymbolExtensions
{
    extension(ISymbol symbol)
    {
        public string FullyQualifiedName =>
            symbol.ToDisplayString(FullyQualifiedFormat);
    }
}
