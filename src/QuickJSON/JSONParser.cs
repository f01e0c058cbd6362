/*
 * Reads JSON text in two stages and writes it back out. TokenizeJSON scans the string with a
 * character state machine into a flat token list, keeping the raw text of numbers and strings.
 * ParseJSON then builds JSONValue objects from that list by recursive descent over a per-thread
 * queue, which ParseValue, ParseArray and ParseObject consume in turn. GetJSONText walks a value
 * tree the other way, appending to a per-thread builder and escaping strings so the tokenizer can
 * read them back. Malformed text makes the tokenizer throw a plain Exception.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace QuickJSON
{
   public class JSONParser
   {
      /// <summary>
      /// Structural and literal tokens carry no Text; NUMBER keeps the exact source characters and
      /// STRING keeps its source text with quotes and escape sequences still in place.
      /// </summary>
      public enum TokenType
      {
         LSQUARE,
         RSQUARE,
         LCURLY,
         RCURLY,
         COMMA,
         COLON,

         NUMBER,
         STRING,

         NULL,
         TRUE,
         FALSE
      }

      /// <summary>
      /// Open means between tokens, and String and Escape track a string literal. The number states
      /// follow the JSON number grammar: NumberBegin after '-', Zero after a leading 0, Number in
      /// integer digits, DecimalStart and Decimal around '.', and ExpSign, ExpStart and Exp through
      /// the exponent.
      /// </summary>
      private enum ScannerState
      {
         Open,
         String,
         Escape,
         Unicode,

         NumberBegin,
         Number,
         Zero,
         DecimalStart,
         Decimal,
         ExpSign,
         ExpStart,
         Exp
      }

      public struct Token
      {
         public TokenType Type;
         public string Text;
      }

      /// <summary>
      /// i is the read index, and a token ends when a character no longer fits the current state.
      /// Example: "[1,-2.5e3]" yields LSQUARE, NUMBER "1", COMMA, NUMBER "-2.5e3" and RSQUARE.
      /// </summary>
      public static List<Token> TokenizeJSON(string s)
      {
         var result = new List<Token>();
         var state = ScannerState.Open;
         // cursor stays -1 until a number or string begins; only those tokens read it, as the
         // start of their text.
         var cursor = -1;
         for (var i = 0; i < s.Length; ++i)
         {
            var c = s[i];
            switch (state)
            {
               case ScannerState.Open:
                  switch (c)
                  {
                     case ' ':
                     case '\t':
                     case '\r':
                     case '\n':
                        // Ignore whitespace
                        break;

                     // A leading 0 gets its own state because JSON allows no further integer
                     // digits after it, so "012" scans as NUMBER "0" followed by NUMBER "12".
                     case '0':
                        state = ScannerState.Zero;
                        cursor = i;
                        break;

                     case '1':
                     case '2':
                     case '3':
                     case '4':
                     case '5':
                     case '6':
                     case '7':
                     case '8':
                     case '9':
                        state = ScannerState.Number;
                        cursor = i;
                        break;

                     case '-':
                        state = ScannerState.NumberBegin;
                        cursor = i;
                        break;

                     case 't':  // true
                     {
                        // Matches the whole literal and moves i to its last letter, so the loop's
                        // ++i resumes after it; any other text starting with this letter throws.
                        if (s.Length > i + 2 && s[i + 1] == 'r' && s[i + 2] == 'u' && s[i + 3] == 'e')
                        {
                           result.Add(new Token {Type = TokenType.TRUE});
                           i += 3;
                        }
                        else throw new Exception();
                        break;
                     }

                     case 'f':  // false
                     {
                        if (s.Length > i + 3 && s[i + 1] == 'a' && s[i + 2] == 'l' && s[i + 3] == 's' && s[i + 4] == 'e')
                        {
                           result.Add(new Token {Type = TokenType.FALSE});
                           i += 4;
                        }
                        else throw new Exception();
                        break;
                     }

                     case 'n': // null
                     {
                        if (s.Length > i + 2 && s[i + 1] == 'u' && s[i + 2] == 'l' && s[i + 3] == 'l')
                        {
                           result.Add(new Token {Type = TokenType.NULL});
                           i += 3;
                        }
                        else throw new Exception();
                        break;
                     }

                     case '"':
                        state = ScannerState.String;
                        cursor = i;
                        break;

                     case '{':
                        result.Add(new Token {Type = TokenType.LCURLY});
                        break;

                     case '}':
                        result.Add(new Token {Type = TokenType.RCURLY});
                        break;

                     case '[':
                        result.Add(new Token {Type = TokenType.LSQUARE});
                        break;

                     case ']':
                        result.Add(new Token {Type = TokenType.RSQUARE});
                        break;

                     case ':':
                        result.Add(new Token {Type = TokenType.COLON});
                        break;

                     case ',':
                        result.Add(new Token {Type = TokenType.COMMA});
                        break;

                     default:
                        // Any other character outside a token, such as a stray letter, throws.
                        throw new Exception();
                  }
                  break;

               case ScannerState.Zero:
                  switch (c)
                  {
                     case 'e':
                     case 'E':
                        state = ScannerState.ExpSign;
                        break;
                     case '.':
                        state = ScannerState.DecimalStart;
                        break;
                     default:
                        result.Add(new Token
                        {
                           Type = TokenType.NUMBER,
                           Text = s.Substring(cursor, i - cursor)
                        });
                        state = ScannerState.Open;
                        // Stepping i back lets the character that ended the number be handled in
                        // Open state on the next pass, so "1]" gives NUMBER and then RSQUARE.
                        --i;
                        break;
                  }
                  break;

               // Digits continue the integer part, while e, E or '.' move on to the exponent or
               // the fraction.
               case ScannerState.Number:
                  switch (c)
                  {
                     case '0':
                     case '1':
                     case '2':
                     case '3':
                     case '4':
                     case '5':
                     case '6':
                     case '7':
                     case '8':
                     case '9':
                        // Keep going, don't change state
                        break;
                     case 'e':
                     case 'E':
                        state = ScannerState.ExpSign;
                        break;
                     case '.':
                        state = ScannerState.DecimalStart;
                        break;
                     default:
                        result.Add(new Token
                        {
                           Type = TokenType.NUMBER,
                           Text = s.Substring(cursor, i - cursor)
                        });
                        state = ScannerState.Open;
                        --i;
                        break;
                  }
                  break;

               // A minus must be followed by a digit; "-" followed by anything else throws.
               case ScannerState.NumberBegin:
                  switch (c)
                  {
                     case '0':
                        state = ScannerState.Zero;
                        break;
                     case '1':
                     case '2':
                     case '3':
                     case '4':
                     case '5':
                     case '6':
                     case '7':
                     case '8':
                     case '9':
                        state = ScannerState.Number;
                        break;
                     default:
                        throw new Exception();
                  }
                  break;

               // At least one digit must follow the decimal point, so "1.e5" and "1.]" both throw.
               case ScannerState.DecimalStart:
                  switch (c)
                  {
                     case '0':
                     case '1':
                     case '2':
                     case '3':
                     case '4':
                     case '5':
                     case '6':
                     case '7':
                     case '8':
                     case '9':
                        state = ScannerState.Decimal;
                        break;
                     default:
                        throw new Exception();
                  }
                  break;

               case ScannerState.Decimal:
                  switch (c)
                  {
                     case '0':
                     case '1':
                     case '2':
                     case '3':
                     case '4':
                     case '5':
                     case '6':
                     case '7':
                     case '8':
                     case '9':
                        // Keep going, don't change state
                        break;
                     case 'e':
                     case 'E':
                        state = ScannerState.ExpSign;
                        break;
                     default:
                        result.Add(new Token
                        {
                           Type = TokenType.NUMBER,
                           Text = s.Substring(cursor, i - cursor)
                        });
                        state = ScannerState.Open;
                        --i;
                        break;
                  }
                  break;

               // After e or E comes an optional sign and then at least one digit; ExpStart demands
               // that digit when a sign was given.
               case ScannerState.ExpSign:
                  switch (c)
                  {
                     case '+':
                     case '-':
                        state = ScannerState.ExpStart;
                        break;
                     case '0':
                     case '1':
                     case '2':
                     case '3':
                     case '4':
                     case '5':
                     case '6':
                     case '7':
                     case '8':
                     case '9':
                        state = ScannerState.Exp;
                        break;
                     default:
                        throw new Exception();
                  }
                  break;

               case ScannerState.ExpStart:
                  switch (c)
                  {
                     case '0':
                     case '1':
                     case '2':
                     case '3':
                     case '4':
                     case '5':
                     case '6':
                     case '7':
                     case '8':
                     case '9':
                        state = ScannerState.Exp;
                        break;
                     default:
                        throw new Exception();
                  }
                  break;

               case ScannerState.Exp:
                  switch (c)
                  {
                     case '0':
                     case '1':
                     case '2':
                     case '3':
                     case '4':
                     case '5':
                     case '6':
                     case '7':
                     case '8':
                     case '9':
                        state = ScannerState.Exp;
                        break;
                     default:
                        result.Add(new Token
                        {
                           Type = TokenType.NUMBER,
                           Text = s.Substring(cursor, i - cursor)
                        });
                        state = ScannerState.Open;
                        --i;
                        break;
                  }
                  break;

               // The closing quote emits the text from the opening quote through this one, quotes
               // included. Raw control characters U+0001 to U+001F inside a string throw.
               case ScannerState.String:
                  if (c == '\\') state = ScannerState.Escape;
                  else if (c == '"')
                  {
                     result.Add(new Token
                     {
                        Type = TokenType.STRING,
                        Text = s.Substring(cursor, i - cursor + 1)
                     });
                     state = ScannerState.Open;
                  }
                  else if (c > '\0' && c < ' ') throw new Exception();
                  break;

               // Only the escape letters that JSON defines are accepted; after one of them,
               // scanning returns to String state.
               case ScannerState.Escape:
                  switch (c)
                  {
                     case '"':
                     case '\\':
                     case '/':
                     case 'b':
                     case 'f':
                     case 'n':
                     case 'r':
                     case 't':
                        state = ScannerState.String;
                        break;

                     case 'u':
                        if (s.Length > i + 2 &&
                         (s[i + 1] >= '0' && s[i + 1] <= '9' || s[i + 1] >= 'A' && s[i + 1] <= 'F' || s[i + 1] >= 'a' && s[i + 1] <= 'f') &&
                         (s[i + 2] >= '0' && s[i + 2] <= '9' || s[i + 2] >= 'A' && s[i + 2] <= 'F' || s[i + 2] >= 'a' && s[i + 2] <= 'f') &&
                         (s[i + 3] >= '0' && s[i + 3] <= '9' || s[i + 3] >= 'A' && s[i + 3] <= 'F' || s[i + 3] >= 'a' && s[i + 3] <= 'f'))
                        {
                           state = ScannerState.String;
                           i += 3;
                        }
                        else throw new Exception();
                        break;

                     default:
                        throw new Exception();
                  }
                  break;
            }
         }
         // At end of input, a number in an accepting state (Zero, Number, Decimal or Exp) is
         // emitted from cursor to the end, so "42" alone yields NUMBER "42". An unterminated
         // string or escape, or a number ending after '-', '.', 'e' or an exponent sign, throws.
         switch (state)
         {
            case ScannerState.Zero:
            case ScannerState.Number:
            case ScannerState.Decimal:
            case ScannerState.Exp:
               result.Add(new Token
               {
                  Type = TokenType.NUMBER,
                  Text = s.Substring(cursor, s.Length - cursor)
               });
               return result;

            case ScannerState.Open:
               return result;

            default:
               throw new Exception();
         }
      }

      /// <summary>
      /// Per-thread parse state, so concurrent ParseJSON calls on different threads keep their own
      /// queue.
      /// </summary>
      [ThreadStatic]
      private static Queue<Token> sTokens;

      /// <summary>
      /// Takes the list from TokenizeJSON and reads one value from its front; any tokens after that
      /// value stay in the queue and are ignored. An empty list makes the first Peek throw
      /// InvalidOperationException.
      /// </summary>
      public static JSONValue ParseJSON(List<Token> tokens)
      {
         sTokens = new Queue<Token>(tokens);
         return ParseValue();
      }

      /// <summary>
      /// Called with '[' at the front of the queue. Elements are parsed while a COMMA follows the
      /// previous one, and the token after the last element is dequeued as the closing bracket.
      /// Example: for [] the Peek finds RSQUARE and nothing is added.
      /// </summary>
      private static JSONValue ParseArray()
      {
         var array = new JSONArray();

         sTokens.Dequeue(); // [
         if (sTokens.Peek().Type != TokenType.RSQUARE)
         {
            array.Add(ParseValue());
            while (sTokens.Peek().Type == TokenType.COMMA)
            {
               sTokens.Dequeue(); // ,
               array.Add(ParseValue());
            }
         }
         sTokens.Dequeue(); // ]
         return array;
      }

      /// <summary>
      /// Uses the same scheme as ParseArray for key and value pairs: each key goes through
      /// ParseString, and the token after it is dequeued as the colon.
      /// </summary>
      private static JSONObject ParseObject()
      {
         var obj = new JSONObject();

         sTokens.Dequeue(); // {
         if (sTokens.Peek().Type != TokenType.RCURLY)
         {
            var key = ParseString();
            sTokens.Dequeue(); // :
            var val = ParseValue();
            obj.Add(key.String, val);
            while (sTokens.Peek().Type == TokenType.COMMA)
            {
               sTokens.Dequeue(); // ,
               key = ParseString();
               sTokens.Dequeue(); // :
               val = ParseValue();
               obj.Add(key.String, val);
            }
         }
         sTokens.Dequeue(); // }
         return obj;
      }

      /// <summary>
      /// Containers, strings and numbers are left at the front for their own parser to consume,
      /// while literals are dequeued here. The default case returns JSONNull without consuming the
      /// token.
      /// </summary>
      private static JSONValue ParseValue()
      {
         switch (sTokens.Peek().Type)
         {
            case TokenType.LSQUARE:
               return ParseArray();
            case TokenType.LCURLY:
               return ParseObject();

            case TokenType.TRUE:
               sTokens.Dequeue();
               return new JSONBool(true);
            case TokenType.FALSE:
               sTokens.Dequeue();
               return new JSONBool(false);
            case TokenType.NULL:
               sTokens.Dequeue();
               return new JSONNull();
            case TokenType.STRING:
               return ParseString();
            case TokenType.NUMBER:
               return ParseNumber();
            default:
               return new JSONNull();
         }
      }

      private static JSONString ParseString()
      {
         var token = sTokens.Dequeue();       // "string"
         // Text still has its quotes, so Substring(1, Length - 2) keeps only the content before
         // unescaping; the token for "" gives an empty string.
         return new JSONString(UnescapeString(token.Text.Substring(1, token.Text.Length - 2)));
      }

      private static JSONNumber ParseNumber()
      {
         var token = sTokens.Dequeue();       // 123
         // The number's source text is passed unchanged to JSONNumber.
         return new JSONNumber(token.Text);
      }

      /// <summary>
      /// Reverses the JSON escapes in a string's content. A backslash as the last character is
      /// copied as it is. Escape letters outside the switch append nothing, and the tokenizer has
      /// already rejected them.
      /// </summary>
      private static string UnescapeString(string s)
      {
         var length = s.Length;
         var builder = new StringBuilder(length);
         for (var i = 0; i < length; ++i)
         {
            var ch = s[i];
            if (ch == '\\' && i < length - 1)
            {
               ++i;
               ch = s[i];
               switch (ch)
               {
                  case '"':
                  case '/':
                  case '\\':
                     builder.Append(ch);
                     break;
                  case 'b':
                     builder.Append('\b');
                     break;
                  case 'f':
                     builder.Append('\f');
                     break;
                  case 'n':
                     builder.Append('\n');
                     break;
                  case 'r':
                     builder.Append('\r');
                     break;
                  case 't':
                     builder.Append('\t');
                     break;
                  case 'u':
                     int code;
                     if (i + 4 < length && int.TryParse(s.Substring(i + 1, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out code))
                     {
                        builder.Append((char)code);
                        i += 4;
                     }
                     break;
               }
            }
            else
            {
               builder.Append(s[i]);
            }
         }
         return builder.ToString();
      }

      private static string EscapeString(string s)
      {
         var length = s.Length;
         var builder = new StringBuilder(length);
         for (var i = 0; i < length; ++i)
         {
            var ch = s[i];
            if (ch == '\\') builder.Append("\\\\");
            else if (ch == '"') builder.Append("\\\"");
            else if (ch == '\b') builder.Append("\\b");
            else if (ch == '\n') builder.Append("\\n");
            else if (ch == '\r') builder.Append("\\r");
            else if (ch == '\t') builder.Append("\\t");
            else if (ch == '\f') builder.Append("\\f");
            else if (ch >= '\x01' && ch <= '\x1F')
            {
               builder.Append("\\u");
               // X4 writes the code as uppercase hex, zero-padded to four digits.
               builder.Append($"{((int)ch):X4}");
            }
            else
            {
               builder.Append(ch);
            }
         }
         return builder.ToString();
      }

      /// <summary>
      /// Collects the whole output of one GetJSONText call; AppendJSONText writes into it
      /// recursively instead of returning strings.
      /// </summary>
      [ThreadStatic]
      private static StringBuilder sJSONTextBuilder;

      /// <summary>
      /// An indent of -1 means compact output; 0 starts pretty printing with two spaces per level.
      /// The builder is per thread, so calls on different threads do not interfere.
      /// </summary>
      public static string GetJSONText(JSONValue v, bool formatted = false)
      {
         // A fresh builder on each call keeps earlier output from this thread out of the result.
         sJSONTextBuilder = new StringBuilder();
         AppendJSONText(v, formatted ? 0 : -1);
         return sJSONTextBuilder.ToString();
      }

      /// <summary>
      /// Dispatches on the value's runtime type. In formatted mode a container writes its opening
      /// bracket, raises the indent, puts each element on its own line indented by two spaces per
      /// level, then lowers the indent and closes on its own line. Example: formatted {"a":1}
      /// becomes "{\n  \"a\":1\n}", and compact mode gives {"a":1}.
      /// </summary>
      private static void AppendJSONText(JSONValue v, int indent)
      {
         var jsonObject = v as JSONObject;
         if (jsonObject != null)
         {
            sJSONTextBuilder.Append("{");
            if (indent != -1)
            {
               sJSONTextBuilder.Append("\n");
               ++indent;
            }

            // Keys are escaped like string values so TokenizeJSON can read them back.
            var elements = jsonObject.Elements;

            if (elements.Count > 0)
            {
               if (indent != -1) sJSONTextBuilder.Append(' ', indent * 2);
               sJSONTextBuilder.Append("\"");
               sJSONTextBuilder.Append(EscapeString(elements[0].Key));
               sJSONTextBuilder.Append("\":");
               // A nested object or array starts on a new line at the key's indentation, so its
               // bracket lines up under the key.
               if (indent != -1 && (elements[0].Value is JSONObject || elements[0].Value is JSONArray))
               {
                  sJSONTextBuilder.Append("\n");
                  sJSONTextBuilder.Append(' ', indent * 2);
               }
               AppendJSONText(elements[0].Value, indent);
            }
            // The first element is written before the loop, so only later elements get a leading
            // comma.
            for (var i = 1; i < elements.Count; ++i)
            {
               sJSONTextBuilder.Append(",");
               if (indent != -1)
               {
                  sJSONTextBuilder.Append("\n");
                  sJSONTextBuilder.Append(' ', indent * 2);
               }
               sJSONTextBuilder.Append("\"");
               sJSONTextBuilder.Append(EscapeString(elements[i].Key));
               sJSONTextBuilder.Append("\":");
               if (indent != -1 && (elements[i].Value is JSONObject || elements[i].Value is JSONArray))
               {
                  sJSONTextBuilder.Append("\n");
                  sJSONTextBuilder.Append(' ', indent * 2);
               }
               AppendJSONText(elements[i].Value, indent);
            }
            // Returns to the outer level so the closing brace lines up with the line that opened
            // the object.
            if (indent != -1)
            {
               --indent;
               sJSONTextBuilder.Append("\n");
               sJSONTextBuilder.Append(' ', indent * 2);
            }
            sJSONTextBuilder.Append("}");
            return;
         }

         var jsonArray = v as JSONArray;
         if (jsonArray != null)
         {
            sJSONTextBuilder.Append("[");
            if (indent != -1)
            {
               sJSONTextBuilder.Append("\n");
               ++indent;
            }

            // Arrays follow the same layout without keys. An empty container in formatted mode
            // still gets both line breaks, so [] at the top level prints as "[\n\n]".
            if (jsonArray.Count > 0)
            {
               if (indent != -1) sJSONTextBuilder.Append(' ', indent * 2);
               AppendJSONText(jsonArray[0], indent);
            }
            for (var i = 1; i < jsonArray.Count; ++i)
            {
               sJSONTextBuilder.Append(",");
               if (indent != -1)
               {
                  sJSONTextBuilder.Append("\n");
                  sJSONTextBuilder.Append(' ', indent * 2);
               }
               AppendJSONText(jsonArray[i], indent);
            }
            if (indent != -1)
            {
               --indent;
               sJSONTextBuilder.Append("\n");
               sJSONTextBuilder.Append(' ', indent * 2);
            }
            sJSONTextBuilder.Append("]");
            return;
         }

         var jsonBool = v as JSONBool;
         if (jsonBool != null)
         {
            sJSONTextBuilder.Append(jsonBool.Bool ? "true" : "false");
            return;
         }

         if (v is JSONNull)
         {
            sJSONTextBuilder.Append("null");
            return;
         }

         // String values go through EscapeString, and UnescapeString reverses every escape it
         // emits, so reparsing the output restores the same text.
         var jsonString = v as JSONString;
         if (jsonString != null)
         {
            sJSONTextBuilder.Append('"');
            sJSONTextBuilder.Append(EscapeString(jsonString.String));
            sJSONTextBuilder.Append('"');
            return;
         }

         // A value of none of the handled types appends nothing.
         var jsonNumber = v as JSONNumber;
         if (jsonNumber != null)
         {
            // Appends the double with the invariant culture so the decimal separator is always '.'.
            sJSONTextBuilder.Append(jsonNumber.Double.ToString(CultureInfo.InvariantCulture));
            return;
         }
      }
   }
}
