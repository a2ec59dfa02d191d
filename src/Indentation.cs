/*
 * Ties one extra indentation level of an IndentedTextWriter to a using block: construction raises
 * Indent, optionally after writing an opener line, and Dispose lowers it and writes the closer if
 * one was given.
 */
using System;
using System.CodeDom.Compiler;

namespace Galveto.MessagePack.SourceGenerators
{
    public readonly struct Indentation : IDisposable
    {
        private readonly IndentedTextWriter writer;
        private readonly string? closer;

        public Indentation(IndentedTextWriter writer)
        {
            this.writer = writer;
            this.closer = null;

            writer.Indent++;
        }

        public Indentation(IndentedTextWriter writer, string opener, string closer)
        {
            this.writer = writer;
            this.closer = closer;

            writer.WriteLine(opener);
            writer.Indent++;
        }

        public void Dispose()
        {
            // Indent drops before the closer is written, so the closer lines up with its opener.
            writer.Indent--;
            if (closer is not null)
            {
                writer.WriteLine(closer);
            }
        }
    }
}
