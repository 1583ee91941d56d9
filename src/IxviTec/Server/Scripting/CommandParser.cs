using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using IxviTec.Client;

namespace IxviTec.Server.Scripting
{
    internal class CommandParser
    {
        private string input;
        private int len;
        private int index;
        private char current;

        private const char EOF = '\uffff';

        /// <summary>
        /// Board id and parent path nodes carry over from one command to the next, so "A:B 1;C 2"
        /// runs A:B and then A:C.
        /// </summary>
        private string savedBoardId;
        private ArrayList savedCommandNodes;

        public CommandParser()
        {
        }

        public IList ParseCommandSequence(string input)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }

            this.input = input;
            this.len = input.Length;
            this.index = 0;
            // Empty input makes current EOF at once. ParseCommand then fails in ReadIdent, so an
            // empty string throws rather than returning an empty list.
            this.current = (input.Length == 0) ? EOF : input[0];

            this.savedBoardId = "";
            this.savedCommandNodes = new ArrayList();

            return ParseCommandSequence();
        }

        private IList ParseCommandSequence()
        {
            IList commands = new ArrayList();
            commands.Add(ParseCommand());

            while (current == ';')
            {
                ScanNext();
                SkipWhiteSpace();
                commands.Add(ParseCommand());
            }

            Check(EOF);

            return commands;
        }

        private ScriptingCommand ParseCommand()
        {
            ScriptingCommand command = new ScriptingCommand();

            // Since boardId and command path may be omitted now, use saved (previouskly parsed) values first.
            StringBuilder sb = new StringBuilder();
            // A leading colon drops the carried-over board id and path. Without it, the new nodes
            // are appended to the saved parent nodes.
            if (current == ':')
            {
                // However, if a command starts with a colon, this means that the following
                // command is a full qualified path (including boardId) and must reset the
                // saved command path.
                ScanNext();
            }
            else
            {
                command.BoardId = this.savedBoardId;
                command.CommandPath.AddRange(this.savedCommandNodes);
            }

            // Now scan the actual command...
            if (current == '@')
            {
                ScanNext();
                command.BoardId = ReadIdent();
                Check(':');
            }

            command.CommandPath.AddRange(ParseCommandNodes());
            for (int i = 0; i < command.CommandPath.Count-1; i++)
            {
                sb.Append((string) command.CommandPath[i]);
                sb.Append(':');
            }
            sb.Append((string) command.CommandPath[command.CommandPath.Count - 1]);
            command.CompoundCommandPath = sb.ToString();

            if (current == '?')
            {
                command.IsQuery = true;
                ScanNext();
            }

            SkipWhiteSpace();
            // '@' is checked here because it also introduces the trailing format specifier. A
            // command followed directly by "@'..'" therefore has no parameters.
            if (current != EOF && current != ';' && current != '@')
            {
                command.Parameters.Add(ParseParam());

                SkipWhiteSpace();
                while (current == ',')
                {
                    ScanNext();
                    SkipWhiteSpace();
                    command.Parameters.Add(ParseParam());
                    SkipWhiteSpace();
                }
            }

            if (current == '@')
            {
                ScanNext();
                // The format specifier is read as a quoted string, so it must start with a quote
                // character.
                command.FormatSpecifier = this.ReadStringParamValue();
            }

            // Save boardId and command nodes for next command.
            this.savedBoardId = command.BoardId;
            // Only the parent nodes are saved, not the leaf node. After "SYS:VOLT:SET 1", the next
            // relative command is resolved under SYS:VOLT.
            this.savedCommandNodes = command.CommandPath.GetRange(0, command.CommandPath.Count-1);

            return command;
        }

        /// <summary>
        /// A '*' command yields a single node holding the identifier after it. The '*' itself is
        /// dropped, so "*RST" gives "RST".
        /// </summary>
        private IList ParseCommandNodes()
        {
            if (current == '*')
            {
                ScanNext();
                // Add support for a wildcard in command node.
                return new string[] { ReadIdent() };
            }

            IList nodes = new ArrayList();
            nodes.Add(ReadIdent());
            while (current == ':')
            {
                ScanNext();
                nodes.Add(ReadIdent());
            }

            return nodes;
        }

        private CommandParameter ParseParam()
        {
            if (current == '{')
            {
                // Array
                ArrayList paramValueArray = new ArrayList();
                ScanNext();

                SkipWhiteSpace();

                if (current != '}')
                {
                    paramValueArray.Add(ReadParamValue());

                    SkipWhiteSpace();
                    while (current == ',')
                    {
                        ScanNext();
                        SkipWhiteSpace();
                        paramValueArray.Add(ReadParamValue());
                        SkipWhiteSpace();
                    }
                }

                Check('}');

                return new CommandParameter(paramValueArray);
            }
            else
            {
                // Simple parameter
                return new CommandParameter(ReadParamValue());
            }
        }

        private void Check(char expected)
        {
            if (current == expected)
            {
                ScanNext();
            }
            else
            {
                Error(String.Format("Token '{0}' expected but '{1}' found.", expected, current));
            }
        }

        /// <summary>
        /// Reaching the end sets index to len, so Substring(pos, index - pos) still captures a
        /// token that runs to the end of the input.
        /// </summary>
        private void ScanNext()
        {
            if (index + 1 < len)
            {
                current = input[++index];
            }
            else
            {
                index = len;
                current = EOF;
            }
        }

        private void SkipWhiteSpace()
        {
            while (Char.IsWhiteSpace(current))
            {
                ScanNext();
            }
        }

        private string ReadIdent()
        {
            int pos = index;

            if (!Char.IsLetterOrDigit(current) && current != '_')
            {
                Error("Identifier expected.");
            }

            while (Char.IsLetterOrDigit(current) || current == '_')
            {
                ScanNext();
            }

            return input.Substring(pos, index - pos);
        }

        private string ReadParamValue()
        {
            // Letter is first character: identifier-like value
            if (Char.IsLetter(current) || current == '_')
            {
                return ReadCharacterParamValue();
            }

            // ' or " is first character: string
            else if (current == '\'' || current == '"')
            {
                return ReadStringParamValue();
            }

            // Digit, dot or minus sign as first char: should be numeric constant
            else if (Char.IsDigit(current) || current == '.' || current == '-')
            {
                return ReadNumericParamValue();
            }

            Error("Invalid parameter value.");
            return null;
        }

        private string ReadCharacterParamValue()
        {
            // Character test
            int start = index;
            while (Char.IsLetterOrDigit(current) || current == '_')
            {
                ScanNext();
            }

            return input.Substring(start, index - start);
        }

        /// <summary>
        /// The opening quote character also closes the string, and doubling it escapes it, e.g.
        /// 'it''s' gives it's. When the loop breaks after a closing quote, current already holds
        /// the next character.
        /// </summary>
        private string ReadStringParamValue()
        {
            // String test
            char openChar = current;
            StringBuilder result = new StringBuilder();
            bool escaped = false;
            do
            {
                ScanNext();
                if (current != EOF)
                {
                    if (escaped)
                    {
                        // Unescape the string
                        if (current == openChar)
                        {
                            escaped = false;
                            result.Append(openChar);
                        }
                    }
                    else
                    {
                        // Escaped character starts if opening character gets duplicated...
                        if (current == openChar)
                        {
                            escaped = true;
                        }
                        else
                        {
                            result.Append(current);
                        }
                    }
                }
                else if (!escaped)
                {
                    // Only end of stream allowed is end of string here.
                    Error("Unexpected end in string sequence found.");
                }

                // A single opening character not followed by another one terminates the string.
                if (escaped && current != openChar)
                {
                    break;
                }
            } while (current != EOF);

            return result.ToString();
        }


        /// <summary>
        /// Returns the value normalised to an invariant decimal string, e.g. "0x1F" gives "31" and
        /// "-0b11" gives "-3". start skips the '-' and any "0x" or "0b" prefix so Convert gets bare
        /// digits.
        /// </summary>
        private string ReadNumericParamValue()
        {
            // Number
            int start = index;
            int radix = 10;
            bool isDouble = false;
            bool isNegative = false;

            // Handle minus sign.
            if (current == '-')
            {
                ScanNext();
                isNegative = true;

                start++;
            }

            // Begin of number determined...if this starts with '0', then
            // it's characteristic for a hex or bin number.
            if (current == '0')
            {
                ScanNext();
                // A lone "0" followed only by EOF or a comma stays base 10. Any other character
                // after it is only skipped when it is a radix marker or an octal digit.
                if (current != EOF && current != ',')
                {
                    // Still not EOF or comma...could be hex, bin or octal?
                    if (current == 'x' || current == 'X')
                    {
                        radix = 16;
                        start = start + 2;			// Hex
                    }
                    else if (current == 'b' || current == 'B')
                    {
                        radix = 2;
                        start = start + 2;			// Bin
                    }
                    else if (current >= '0' && current <= '9')
                    {
                        // For octal, start is not moved. The leading zero stays in the substring,
                        // and Convert.ToInt64 accepts it in base 8.
                        radix = 8;							// Oct
                    }

                    // Skip trailing character.
                    if (radix != 10)
                    {
                        ScanNext();
                    }
                }
            }

            // Scan digits and letters...the later ones for symmetric reason to hex, bin or octal.
            while (current != EOF && (Char.IsDigit(current) || ('a' <= current && current <= 'f') || ('A' <= current && current <= 'F')))
            {
                ScanNext();
            }

            // Possible floating-point value...this is treated as double...
            if (current != EOF && current == '.')
            {
                ScanNext();
                isDouble = true;

                while (current != EOF && Char.IsDigit(current))
                {
                    ScanNext();
                }

                // Scan even if it its an exponent.
                if (current != EOF && (current == 'E' || current == 'e'))
                {
                    ScanNext();
                    if (current != EOF && (current == '+' || current == '-'))
                    {
                        ScanNext();
                    }

                    while (current != EOF && Char.IsDigit(current))
                    {
                        ScanNext();
                    }
                }
            }

            // Convert to string and drop terminating character (delimiter or EOF).
            string paramValue = input.Substring(start, index - start);
            if (paramValue.Length == 0)
            {
                Error("Invalid parameter value.");
            }

            string result;
            try
            {
                if (isDouble)
                {
                    // Get as double...
                    double doubleValue = Convert.ToDouble(paramValue, System.Globalization.NumberFormatInfo.InvariantInfo);
                    if (isNegative)
                    {
                        doubleValue *= -1.0;
                    }
                    result = doubleValue.ToString(System.Globalization.NumberFormatInfo.InvariantInfo);
                }
                else
                {
                    // Get as integer...
                    Int64 intValue = Convert.ToInt64(paramValue, radix);
                    if (isNegative)
                    {
                        // The sign is applied after conversion, so the unsigned range limits the
                        // magnitude.
                        intValue *= -1;
                    }
                    result = intValue.ToString(System.Globalization.NumberFormatInfo.InvariantInfo);
                }
            }
            catch (Exception)
            {
                Error("Invalid number value.");
                result = null;
            }

            return result;
        }

        private void Error(string msg)
        {
            // Create and throw an exception on error.
            throw new SibScriptingException(String.Format("Failed to parse SCPI command string at index {0}: {1}", index, msg));
        }
    }
}
