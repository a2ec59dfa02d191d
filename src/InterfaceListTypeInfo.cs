/*
 * Holds one element symbol, with record value equality.
 */
namespace Galveto.MessagePack.SourceGenerators
{
    public sealed record InterfaceListTypeInfo(EquatableTypeSymbol Element) :
        ITypeInfo
    {
        /// <summary>
        /// Double dispatch: calls VisitInterfaceList and returns its result.
        /// </summary>
        public TResult Accept<TVisitor, TResult>(TVisitor visitor) where TVisitor : ITypeInfoVisitor<TResult>
            => visitor.VisitInterfaceList(this);
    }
}
