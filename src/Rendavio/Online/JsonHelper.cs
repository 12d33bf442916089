/*
 * Converts between JSON text and SimpleJSON node trees with a hand-written parser and writer, and
 * routes typed conversions either to those or to Unity's JsonUtility. To serialise a node,
 * EstimateSize first walks the tree following the writer's layout to pick a StringBuilder
 * capacity, and ToJsonFromJsonNode then walks it again to write the text. Parse scans the
 * characters once. It keeps a stack of open containers and two reusable builders for the current
 * key and value, and AddElement with Numberize turns each finished token into a node.
 * JsonHelper.FromJson picks a path from the requested type and reaches the generic helpers through
 * reflection.
 */
namespace Rendavio.Online
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Text;
    using UnityEngine;
    /// <summary>
    /// Gives an array a named public field, Items, so a field-based serializer such as JsonUtility
    /// can hold it.
    /// </summary>
    [System.Serializable]
    public class Wrapper<T>
    {
        public T[] Items;
        
        public Wrapper()
        {
        }
    }
    ///<summary>No Garbage Version of native SimpleJSON JSON.ToJson.</summary>
    public static class JSONNoGarbage
    {
    
        /// <summary>
        /// Compares two trees structurally, recursing into arrays and objects.
        /// </summary>
        internal static bool IsJsonNodeEqual(SimpleJSON.JSONNode l, SimpleJSON.JSONNode r)
        {
            // Two nulls are equal, and one null against a node is not.
            bool lIsNull = l == null;
            bool rIsNull = r == null;
            if (lIsNull && rIsNull)
            {
                return true;
            }
            if (lIsNull != rIsNull)
            {
                return false;
            }

            // Int, Float, Double and Bool form one numeric family, so differing tags within it
            // still go on to a value comparison.
            bool lIsNumber = false;

            switch (l.Tag)
            {
                case SimpleJSON.JSONBinaryTag.IntValue:
                case SimpleJSON.JSONBinaryTag.FloatValue:
                case SimpleJSON.JSONBinaryTag.DoubleValue:
                case SimpleJSON.JSONBinaryTag.BoolValue:
                    lIsNumber = true;
                    break;
            }

            bool rIsNumber = false;
            switch (r.Tag)
            {
                case SimpleJSON.JSONBinaryTag.IntValue:
                case SimpleJSON.JSONBinaryTag.FloatValue:
                case SimpleJSON.JSONBinaryTag.DoubleValue:
                case SimpleJSON.JSONBinaryTag.BoolValue:
                    rIsNumber = true;
                    break;
            }

            // A tag mismatch is accepted only within the numeric family, or when both nodes are
            // JSONClass instances, such as Object against Class. A string node "1" therefore never
            // equals an Int node 1.
            if (l.Tag != r.Tag)
            {
                if (lIsNumber != rIsNumber || (!lIsNumber && !(l is SimpleJSON.JSONClass && r is SimpleJSON.JSONClass)))
                {
                    return false;
                }
            }

            switch (l.Tag)
            {
                case SimpleJSON.JSONBinaryTag.Value:
                case SimpleJSON.JSONBinaryTag.IntValue:
                case SimpleJSON.JSONBinaryTag.DoubleValue:
                case SimpleJSON.JSONBinaryTag.BoolValue:
                case SimpleJSON.JSONBinaryTag.FloatValue:
                    // Numeric values with different tags are compared by their Value text, so they
                    // match only when that text is identical.
                    if (((SimpleJSON.JSONData)l).Value != ((SimpleJSON.JSONData)r).Value)
                    {
                        return false;
                    }
                    break;
                case SimpleJSON.JSONBinaryTag.Array:
                    var arrL = (SimpleJSON.JSONArray)l;
                    var arrR = (SimpleJSON.JSONArray)r;
                    if (arrL.Count != arrR.Count)
                    {
                      return false;
                    }
                    // Array elements are compared pairwise by position, so order matters.
                    for (int arrCnt = 0; arrCnt < arrL.Count; ++arrCnt)
                    {
                      if (IsJsonNodeEqual(arrL.List[arrCnt], arrR.List[arrCnt]) == false)
                      {
                        return false;
                      }
                    }
                    break;
                case SimpleJSON.JSONBinaryTag.Object:
                case SimpleJSON.JSONBinaryTag.Class:
                    var objL = (SimpleJSON.JSONClass)l;
                    var objR = (SimpleJSON.JSONClass)r;
                    if (objL.Count != objR.Count)
                    {
                      return false;
                    }


                    // Both dictionaries are walked in step and keys are compared by enumeration
                    // position, not looked up by name. The counts are already equal, so both walks
                    // end together.
                    Dictionary<string, SimpleJSON.JSONNode>.Enumerator enumeratorL = objL.Dict.GetEnumerator();
                    Dictionary<string, SimpleJSON.JSONNode>.Enumerator enumeratorR = objR.Dict.GetEnumerator();

                    while (enumeratorL.MoveNext() && enumeratorR.MoveNext())
                    {
                        if (enumeratorL.Current.Key != enumeratorR.Current.Key)
                        {
                            return false;
                        }
                        if (IsJsonNodeEqual(enumeratorL.Current.Value, enumeratorR.Current.Value) == false)
                        {
                            return false;
                        }
                    }
                    break;
                // Two null nodes are equal.
                case SimpleJSON.JSONBinaryTag.NullValue:
                    break;
                // Any other tag counts as equal once the tag check passes.
                default:
                    // Shouldn't be here
                    break;
            }
            return true;
        }
        /// <summary>
        /// Escapes only backslash, quote, \n, \r, \t, \b and \f. Every other character, including
        /// other control characters and non-ASCII text, is appended as is. Null text appends
        /// nothing.
        /// </summary>
        internal static void Escape(StringBuilder sb, string aText)
        {
            if (aText == null)
            {
                return;
            }

            foreach (char token in aText)
            {
                switch (token)
                {
                    case '\\':
                        sb.Append('\\');
                        sb.Append('\\');
                        break;
                    case '\"':
                        sb.Append('\\');
                        sb.Append('\"');
                        break;
                    case '\n':
                        sb.Append('\\');
                        sb.Append('n');
                        break;
                    case '\r':
                        sb.Append('\\');
                        sb.Append('r');
                        break;
                    case '\t':
                        sb.Append('\\');
                        sb.Append('t');
                        break;
                    case '\b':
                        sb.Append('\\');
                        sb.Append('b');
                        break;
                    case '\f':
                        sb.Append('\\');
                        sb.Append('f');
                        break;
                    default:
                        sb.Append(token);
                        break;
                }
            }
        }
        
        /// <summary>
        /// Adds to the caller's counter instead of returning a value, so the recursion builds one
        /// total. For {"a":"x"} without pretty printing: 1 for '{', 4 for the quoted key and colon,
        /// 3 for the quoted one-character value and 1 for '}', giving 9, the length written.
        /// Escapes are not counted, so text that needs them makes the builder grow past the
        /// estimate.
        /// </summary>
        internal static void EstimateSize(ref int size, SimpleJSON.JSONNode node, int prefix, bool pretty)
        {
            switch (node.Tag)
            {
                case SimpleJSON.JSONBinaryTag.Array:
                    SimpleJSON.JSONArray arr = (SimpleJSON.JSONArray)node;
                    // [ ]
                    size += 1; // '['
                    if (pretty)
                    {
                        // ' '
                        size += 1; // ' '
                    }

                    bool isShiftOffDone = false;

                    // Only elements after the first get a separator, just as in the writer.
                    for (int i = 0; i < arr.Count; i++)
                    {
                        // get next
                        var N = arr.List[i]; // JSON_Chain_Arr_NextValue

                        if (isShiftOffDone == false)
                        {
                            isShiftOffDone = true;
                        }
                        else
                        {
                            size += 1; // ','
                            if (pretty)
                            {
                                // ' '
                                size += 1; // ' '
                            }
                        }

                        if (pretty)
                        {
                            // '\n'
                            size += 1; // '\n'

                            // Indent
                            size += (prefix + 1) * 2;
                        }

                        // recursive!
                        EstimateSize(ref size, N, prefix + 1, pretty);
                    }
                    if (pretty)
                    {
                        size += 1; // '\n'

                        // Indent

                        // position of ']' after '\n'
                        size += (prefix + 1) * 2;
                    }

                    size += 1; // ']'
                    break;
                case SimpleJSON.JSONBinaryTag.Object:
                case SimpleJSON.JSONBinaryTag.Class:
                    SimpleJSON.JSONClass obj = (SimpleJSON.JSONClass)node; 
                    // { }
                    size += 1; // '{'

                    isShiftOffDone = false;

                    foreach (var kvp in obj.Dict)
                    {
                        string key = kvp.Key;
                        var val = kvp.Value;

                        if (isShiftOffDone == false)
                        {
                            isShiftOffDone = true;
                        }
                        else
                        {
                            size += 1; // ','
                            if (pretty)
                            {
                                // ' '
                                size += 1; // ' '
                            }
                        }

                        if (pretty)
                        {
                            size += 1; // '\n'

                            // Indent
                            // position of "Key" right after '\n'
                            size += (prefix + 1) * 2;
                        }
                        size += 1; // '"'
                        size += key.Length;
                        size += 1; // '"'

                        size += 1; // ':'

                        if (pretty)
                        {
                            // ' ' exactly after ':'
                            size += 1; // ' '
                        }

                        EstimateSize(ref size, val, prefix + 1, pretty);
                    }
                    if (pretty)
                    {
                        size += 1; // '\n'                        
                        // Indent
                        // position of '}' after '\n'
                        size += prefix * 2;
                    }
                     size += 1; // '}'

                    break;
                case SimpleJSON.JSONBinaryTag.IntValue:
                case SimpleJSON.JSONBinaryTag.FloatValue:
                case SimpleJSON.JSONBinaryTag.DoubleValue:
                case SimpleJSON.JSONBinaryTag.BoolValue:
                    var data = (SimpleJSON.JSONData)node;
                    // Counts the same Data text the writer appends unquoted.
                    size += data.Data.Length;
                    break;
                case SimpleJSON.JSONBinaryTag.Value:
                    var data2 = (SimpleJSON.JSONData)node;
                    // The two extra characters are the quotes around the string.
                    size += 1;
                    size += data2.Data.Length;
                    size += 1;
                    break;
                case SimpleJSON.JSONBinaryTag.NullValue:
                    size += 4; // "null" size
                    break;
                default:
                    // Shouldn't be here
                    break;
            }
        }


        /// <summary>
        /// Writes the node recursively. prefix is the nesting depth, and each level indents by two
        /// spaces. With pretty printing, a top-level array of A and B comes out as "[ \n  A, \n
        /// B\n]": the comma and a space end a line, and the closing bracket is indented to the
        /// array's own depth. An object with key k gives "{\n  \"k\": v\n}", with no space after
        /// the brace.
        /// </summary>
        internal static void ToJsonFromJsonNode(StringBuilder sb, SimpleJSON.JSONNode node, int prefix, bool pretty)
        {
            switch (node.Tag)
            {
                case SimpleJSON.JSONBinaryTag.Array:
                    var arr = (SimpleJSON.JSONArray)node;
                    sb.Append('[');
                    if (pretty)
                    {
                        sb.Append(' ');
                    }
                    
                    bool isShiftOffDone = false;

                    for (int i = 0; i < arr.Count; i++)
                    {
                        // get next
                        var N = arr.List[i]; // JSON_Chain_Arr_NextValue

                        if (isShiftOffDone == false)
                        {
                            isShiftOffDone = true;
                        }
                        else
                        {
                            sb.Append(',');
                            if (pretty)
                            {
                                sb.Append(' ');
                            }
                        }

                        if (pretty)
                        {
                            sb.Append('\n');

                            // Indent
                            sb.Append(' ', (prefix + 1) * 2);
                        }

                        // recursive!
                        ToJsonFromJsonNode(sb, N, prefix + 1, pretty);
                    }
                    if (pretty)
                    {
                        sb.Append('\n');

                        // Indent
                        sb.Append(' ', prefix * 2);
                    }

                    sb.Append(']');
                    break;
                case SimpleJSON.JSONBinaryTag.Object:
                case SimpleJSON.JSONBinaryTag.Class:
                    var obj = (SimpleJSON.JSONClass)node; 
                    sb.Append('{');

                    isShiftOffDone = false;

                    foreach (var kvp in obj.Dict)
                    {
                        string key = kvp.Key;
                        var val = kvp.Value;

                        if (isShiftOffDone == false)
                        {
                            isShiftOffDone = true;
                        }
                        else
                        {
                            sb.Append(',');
                            if (pretty)
                            {
                                sb.Append(' ');
                            }
                        }

                        if (pretty)
                        {
                            sb.Append('\n');

                            // Indent
                            sb.Append(' ', (prefix + 1) * 2);
                        }
                        sb.Append('"');
                        sb.Append(key);
                        sb.Append('"');

                        sb.Append(':');

                        if (pretty)
                        {
                            // ' ' exactly after ':'
                            sb.Append(' ');
                        }

                        ToJsonFromJsonNode(sb, val, prefix + 1, pretty);
                    }
                    if (pretty)
                    {
                        sb.Append('\n');
                        
                        // Indent
                        sb.Append(' ', prefix * 2);
                    }
                    sb.Append('}');
                    break;
                case SimpleJSON.JSONBinaryTag.IntValue:
                case SimpleJSON.JSONBinaryTag.FloatValue:
                case SimpleJSON.JSONBinaryTag.DoubleValue:
                case SimpleJSON.JSONBinaryTag.BoolValue:
                    var data = (SimpleJSON.JSONData)node;
                    // Numbers and booleans are written as their Data text, without quotes.
                    sb.Append(data.Data);
                    break;
                case SimpleJSON.JSONBinaryTag.Value:
                    var data2 = (SimpleJSON.JSONData)node;
                    sb.Append('"');
                    // Only string values go through Escape.
                    Escape(sb, data2.Data);
                    sb.Append('"');
                    break;
                case SimpleJSON.JSONBinaryTag.NullValue:
                    sb.Append("null");
                    break;
                // An unrecognised tag writes nothing.
                default:
                    // Shouldn't be here
                    break;
            }
        }

        public static string ToJson(SimpleJSON.JSONNode o)
        {
            // Starts at 1 and adds the compact-layout estimate. ToJson never uses pretty printing.
            // A null node fails at the Tag read inside EstimateSize.
            int capacity = 1;

            EstimateSize(ref capacity, o, 0, false);

            StringBuilder sb = new StringBuilder(capacity);

            ToJsonFromJsonNode(sb, o, 0, false);

            var ret = sb.ToString();
            // ToString has already produced a separate string, so clearing the builder does not
            // affect ret.
            sb.Length = 0;

            return ret;
        }

        /// <summary>
        /// Compares a builder with a string character by character, without building an
        /// intermediate string.
        /// </summary>
        static bool EqualsToString(StringBuilder token, string value)
        {
            int len = token.Length;
            if (len != value.Length)
            {
                return false;
            }
            for (int cnt = 0; cnt < len; ++cnt)
            {
                if (token[cnt] != value[cnt])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Quoted tokens become string values. Array contexts append without a name, and object
        /// contexts use tokenName as the key.
        /// </summary>
        static void AddElement(SimpleJSON.JSONNode ctx, StringBuilder token, StringBuilder tokenName, bool tokenIsString)
        {
            if (tokenIsString)
            {
                if (ctx is SimpleJSON.JSONArray)
                {
                    ctx.Add(token.ToString());
                }
                else
                {
                    ctx.Add(tokenName.ToString(), token.ToString());
                }
            }
            else
            {
                // NOTE: Here we have to diferenciate numbers from "keywords"
                if (EqualsToString(token, "null"))
                {
                    if (ctx is SimpleJSON.JSONArray)
                    {
                        ctx.Add(new SimpleJSON.JSONData());
                    }
                    else
                    {
                        ctx.Add(tokenName.ToString(), new SimpleJSON.JSONData());
                    }
                }
                else
                {
                    var node = Numberize(token.ToString());
                    if (ctx is SimpleJSON.JSONArray)
                    {
                        ctx.Add(node);
                    }
                    else
                    {
                        ctx.Add(tokenName.ToString(), node);
                    }
                }
            }
        }

        /// <summary>
        /// Tries int, then double, then bool, so "1" becomes IntValue and "1.5" becomes
        /// DoubleValue. Double.TryParse uses the invariant culture. Any other unquoted token
        /// throws NotImplementedException.
        /// </summary>
        internal static SimpleJSON.JSONData Numberize(string token)
        {
            bool isBool = false;
            int boxedInt;
            double boxedDouble;

            // Out-of-range integers such as 3000000000 fail here and are caught by the double
            // parse.
            if (Int32.TryParse(token, out boxedInt))
            {
                return new SimpleJSON.JSONData(boxedInt);
            }

            // With the invariant culture, NaN and Infinity parse here too, so those bare words
            // become double values.
            if (Double.TryParse(token, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out boxedDouble))
            {
                return new SimpleJSON.JSONData(boxedDouble);
            }

            // Boolean.TryParse ignores case, so an unquoted True or TRUE is accepted as well.
            if (Boolean.TryParse(token, out isBool))
            {
                // special case! "false" and "true" without quotation marks are used
                // as values datatype from example
                return new SimpleJSON.JSONData(isBool);
            }
            
            throw new NotImplementedException(token);
        }

        /// <summary>
        /// Strips leading and trailing spaces only, not tabs. It modifies the builder itself and
        /// returns it. "  ab " becomes "ab", and a builder of only spaces becomes empty.
        /// </summary>
        internal static StringBuilder Trim(StringBuilder sb)
        {
            int leadingCount = 0;
            int length = sb.Length;
            for (int i = 0; i < length; ++i)
            {
                if (sb[i] == ' ')
                {
                    leadingCount++;
                }
                else
                {
                    break;
                }
            }
            sb.Remove(0, leadingCount);

            length = sb.Length;
            int trailingCount = 0;
            for (int i = length - 1; i >= 0; --i)
            {
                if (sb[i] == ' ')
                {
                    trailingCount++;
                }
                else
                {
                    break;
                }
            }

            sb.Remove(sb.Length - trailingCount, trailingCount);

            return sb;
        }

        /// <summary>
        /// Works as a single pass with a state machine. Text without any bracket returns null: "5"
        /// collects a token that is never attached. Containers left unclosed are not reported; the
        /// innermost open one is returned, as with {"a":[1.
        /// </summary>
        public static SimpleJSON.JSONNode Parse(string aJSON)
        {
            // True between an opening and a closing quote. Structural characters are added to the
            // token while it is set.
            bool isString = false;
            Stack<SimpleJSON.JSONNode> stack = new Stack<SimpleJSON.JSONNode>();
            SimpleJSON.JSONNode ctx = null;
            int i = 0;
            StringBuilder token = new StringBuilder(256);
            StringBuilder tokenName = new StringBuilder(256);

            // Records that the current token came from quotes. This keeps "" apart from no value:
            // "a":"" adds an empty string, while nothing after a key adds nothing.
            bool quoted = false;

            for (; i < aJSON.Length; i++)
            {
                switch (aJSON[i])
                {
                    case '{':
                        if (isString)
                        {
                            token.Append(aJSON[i]);
                            break;
                        }
                        stack.Push(new SimpleJSON.JSONClass());
                        // The first container has no parent. It stays the root that Parse returns.
                        if (ctx != null)
                        {
                            tokenName = Trim(tokenName);
                            if (ctx is SimpleJSON.JSONArray)
                            {
                                ctx.Add(stack.Peek());
                            }
                            else if (tokenName.Length != 0)
                            {
                                ctx.Add(tokenName.ToString(), stack.Peek());
                            }
                        }
                        // The key has been used for the new container, so both builders start
                        // fresh for its contents.
                        tokenName.Length = 0;
                        token.Length = 0;
                        ctx = stack.Peek();
                        break;

                    case '[':
                        if (isString)
                        {
                            token.Append(aJSON[i]);
                            break;
                        }

                        stack.Push(new SimpleJSON.JSONArray());
                        if (ctx != null)
                        {
                            tokenName = Trim(tokenName);
                            if (ctx is SimpleJSON.JSONArray)
                            {
                                ctx.Add(stack.Peek());
                            }
                            else if (tokenName.Length != 0)
                            {
                                ctx.Add(tokenName.ToString(), stack.Peek());
                            }
                        }
                        tokenName.Length = 0;
                        token.Length = 0;
                        ctx = stack.Peek();
                        break;

                    case ']':
                    // Both closers are handled the same way: either one pops the top container.
                    case '}':
                        if (isString)
                        {
                            token.Append(aJSON[i]);
                            break;
                        }
                        if (stack.Count == 0)
                            throw new Exception("JSON Parse: Too many closing brackets");

                        stack.Pop();
                        if (token.Length > 0 || quoted)
                        {
                            tokenName = Trim(tokenName);
                            AddElement(ctx, token, tokenName, quoted);
                            quoted = false;
                        }
                        tokenName.Length = 0;
                        token.Length = 0;
                        // When the root closes, the stack is empty and ctx keeps the root. For
                        // {"a":[1]}, the ']' adds 1 to the array and moves ctx back to the object,
                        // and the final '}' leaves ctx on that object.
                        if (stack.Count > 0)
                            ctx = stack.Peek();
                        break;

                    case ':':
                        if (isString)
                        {
                            token.Append(aJSON[i]);
                            break;
                        }
                        // Swaps the builders instead of copying: the collected text becomes the
                        // key, and the old key builder is cleared for reuse as the value.
                        var T = tokenName;
                        tokenName = token;
                        token = T;
                        token.Length = 0;
                        quoted = false;
                        break;

                    case '"':
                        // An escaped quote never reaches this case, because the backslash case
                        // consumes the character after it.
                        isString = !isString;
                        // Stays true after the closing quote until ',', ':' or a closer resets it.
                        quoted |= isString;
                        break;

                    case ',':
                        if (isString)
                        {
                            token.Append(aJSON[i]);
                            break;
                        }
                        if (token.Length > 0 || quoted)
                            AddElement(ctx, token, tokenName, quoted);
                        tokenName.Length = 0;
                        token.Length = 0;
                        quoted = false;
                        break;

                    case '\r':
                    case '\n':
                        // Raw line breaks are dropped, even inside strings.
                        break;

                    case ' ':
                    case '\t':
                        if (isString)
                            token.Append(aJSON[i]);
                        // Outside strings, whitespace is dropped, so [1 2] yields the single token
                        // "12".
                        break;

                    case '\\':
                        // Consumes the escaped character. Outside a string, the backslash and that
                        // character are both skipped. A backslash as the last character of a
                        // string indexes past the end and throws.
                        ++i;
                        if (isString)
                        {
                            char C = aJSON[i];
                            switch (C)
                            {
                                case 't':
                                    token.Append('\t');
                                    break;
                                case 'r':
                                    token.Append('\r');
                                    break;
                                case 'n':
                                    token.Append('\n');
                                    break;
                                case 'b':
                                    token.Append('\b');
                                    break;
                                case 'f':
                                    token.Append('\f');
                                    break;
                                case 'u':
                                    {
                                        // Reads exactly four hex digits. Fewer remaining
                                        // characters make Substring throw, and non-hex text makes
                                        // int.Parse throw. i += 4 then skips the digits.
                                        string s = aJSON.Substring(i + 1, 4);
                                        token.Append((char)int.Parse(s, System.Globalization.NumberStyles.AllowHexSpecifier));
                                        i += 4;
                                        break;
                                    }
                                default:
                                    // Escapes such as \", \\ and \/ add the character itself.
                                    token.Append(C);
                                    break;
                            }
                        }
                        break;
                    default:
                        // Digits, letters, signs and dots collect into the current token.
                        token.Append(aJSON[i]);
                        break;
                }
            }
            if (isString)
            {
                throw new Exception("JSON Parse: Quotation marks seems to be messed up.");
            }
            token.Length = 0;
            tokenName.Length = 0;
            return ctx;
        }
    }

    /// <summary>Helper for creating and parsing objects as JSON.</summary>
    public static class JsonHelper
    {
        /// <summary>Create JSON from an object or a JSON node</summary>
        /// <param name="obj">Object to export as a JSON string</param>
        /// <returns>JSON string</returns>
        public static string ToJson(object obj)
        {
            var asJsonNodePossible = obj as SimpleJSON.JSONNode;
            if (asJsonNodePossible == null)
            {
                // Any object that is not a SimpleJSON node goes to Unity's JsonUtility.
                return JsonUtility.ToJson(obj);
            }
            return JSONNoGarbage.ToJson(asJsonNodePossible);
        }

        /// <summary>Create a serializable object from JSON</summary>
        /// <param name="arg">JSON string</param>
        /// <typeparam name="T">Serializable class to create from JSON</typeparam>
        /// <returns>Serializable class object</returns>
        public static T FromJsonObject<T>(string arg)
        {
            return JsonUtility.FromJson<T>(arg);
        }

        public static T[] FromJsonToArray<T>(string arg)
        {
            // A parse with no bracket returns null, and root.Count then throws.
            var root = JSONNoGarbage.Parse(arg);
            T[] ret = new T[root.Count];
            int i = 0;
            foreach (var child in root.Children)
            {
                // Each child is turned back into text and read again through FromJson<T>, so the
                // element type picks its own path there.
                ret[i++] = FromJson<T>(child.AsObject.ToString());
            }
            return ret;
        }

        public static T[] FromJsonToJsonClassArray<T>(string arg) where T : SimpleJSON.JSONClass, new()
        {
            var root = JSONNoGarbage.Parse(arg);
            T[] ret = new T[root.Count];
            int i = 0;
            foreach (var child in root.Children)
            {
                // The array has root.Count slots, filled in Children order, each with a fresh T
                // handed the child through Swap.
                ret[i] = new T();
                ret[i].Swap(child.AsObject);
                ++i;
            }
            return ret;
        }

        public static T FromJsonJsonNodeToJsonClass<T>(SimpleJSON.JSONNode node) where T : SimpleJSON.JSONClass, new()
        {
            T tRet = new T();
            
            var jsonClass = node.AsObject;
            foreach (var kvp in jsonClass)
            {
                // Builds a new T and adds the source's key/value pairs one by one.
                tRet.Add(kvp.Key, kvp.Value);
            }

            return tRet;
        }

        public static T FromJsonStringToJsonClass<T>(string arg) where T : SimpleJSON.JSONClass, new()
        {
            // The cast needs the text's root to be an object. An array root throws
            // InvalidCastException.
            var root = (SimpleJSON.JSONClass)JSONNoGarbage.Parse(arg);
            T tRet = new T();
            tRet.Swap(root);

            return tRet;
        }

        /// <summary>Create a serializable class from JSON</summary>
        /// <param name="arg">JSON string</param>
        /// <typeparam name="T">Serializable object to create from JSON</typeparam>
        /// <returns>Serializable class object</returns>
        public static T FromJson<T>(string arg)
        {
            var type = typeof(T);

            if (type == typeof(System.Object))
            {
                // A request for plain object returns null without reading arg.
                return (T)(object)null;
            }

            if (type == typeof(SimpleJSON.JSONNode) || type == typeof(SimpleJSON.JSONArray))
            {
                var parseMethod = typeof(JSONNoGarbage).GetMethod("Parse");
                var args = new System.Object[]{ arg };
                // A JSONArray request for text whose root is an object fails at this cast.
                // Exceptions thrown inside a reflected call arrive wrapped in
                // TargetInvocationException.
                return (T)parseMethod.Invoke(null, args);
            }

            // JSONClass and its subclasses end up here. A node type that does not derive from
            // JSONClass, or has no parameterless constructor, fails the generic constraint in
            // MakeGenericMethod with an ArgumentException.
            if (type.IsSubclassOf(typeof(SimpleJSON.JSONNode)))
            {
                // Reflection
                var openMethod = typeof(JsonHelper).GetMethod("FromJsonStringToJsonClass");
                var method = openMethod.MakeGenericMethod(type);
                var args = new System.Object[] {arg};
                return (T)method.Invoke(null, args);
            }

            if (type.IsArray)
            {
                Type tElem = typeof(T).GetElementType();
                // IsSubclassOf is false for the type itself, so JSONClass[] takes the plain array
                // path: FromJsonToArray<JSONClass> reads each element through FromJson<JSONClass>.
                if (tElem.IsSubclassOf(typeof(SimpleJSON.JSONClass)))
                {
                    // Reflection
                    var openMethod = typeof(JsonHelper).GetMethod("FromJsonToJsonClassArray");
                    var method = openMethod.MakeGenericMethod(tElem);
                    var args = new System.Object[] {arg};
                    return (T)method.Invoke(null, args);
                }

                // Normal Serializable Array
                var arrayOpenMethod = typeof(JsonHelper).GetMethod("FromJsonToArray");
                var arrayMethod = arrayOpenMethod.MakeGenericMethod(tElem);
                var arrayArgs = new System.Object[] {arg};
                return (T)arrayMethod.Invoke(null, arrayArgs);
            }

            // Every remaining type is read by Unity's JsonUtility.
            return FromJsonObject<T>(arg);
        }
    }
}
