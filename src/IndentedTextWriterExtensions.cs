/*
 * Shorthands for writing generated code: a blank line written without indent tabs, and Indent
 * overloads that return an Indentation whose disposal at the end of a using block restores the
 * level.
 */
using System.CodeDom.Compiler;

namespace Galveto.MessagePack.SourceGenerators
{
    public static class IndentedTextWriterExtensions
    {
        public static void WriteEmptyLine(this IndentedTextWriter writer)
        {
            writer.WriteLineNoTabs(string.Empty);
        }

        public static Indentation Indent(this IndentedTextWriter writer)
        {
            return new Indentation(writer);
        }

        public static Indentation Indent(this IndentedTextWriter writer, string opener, string closer)
        {
            return new Indentation(writer, opener, closer);
        }
    }
}
