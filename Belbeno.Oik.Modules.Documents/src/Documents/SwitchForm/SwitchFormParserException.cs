/*
 * Exception for failures while parsing a line; the message-taking constructors embed the offending
 * line in a Russian-language message, optionally wrapping the inner cause.
 */
using System;

namespace Belbeno.Oik.Modules.Documents.Documents.SwitchForm {
    public class SwitchFormParserException : Exception {
        public SwitchFormParserException() { }
        public SwitchFormParserException(string line) : base($"Ошибка разбора строки: {line}") { }
        public SwitchFormParserException(string line, Exception inner) : base($"Ошибка разбора строки: {line}", inner) { }
    }
}
