/*
 * Parses and evaluates a small boolean language in one pass, computing values as it reads instead
 * of building a tree. The constructor wraps the trimmed source in parentheses and keeps a
 * lower-cased twin buffer for keyword matching. Evaluate resets one shared cursor, mParsePos, and
 * descends through EvaluateExpression, EvaluateAndTerm and GetValue. Those call the Peek helpers,
 * which measure a token without moving the cursor, and the Get helpers, which consume it.
 * Variables are resolved through the callback into ExpressionValue objects, whose VT says which
 * field holds the data. Comparisons first coerce both sides to a common type, and AND binds
 * tighter than OR.
 */
using System;
using System.Text;

namespace RaltaRix.Interactions
{
    /// <summary>
    /// This class implements a boolean expression parser.  The parser is limited to use in the Interaction Server
    /// routing functionality, and thus does not support much of the complex functionality available in parsers
    /// such as C/C++/C# expressions.
    /// </summary>
    public class BooleanExpression
    {
        /// <summary>
        /// The VariableCallback delegate is used by the parser to evaluate variables in the source
        /// expression.  All variables must have unique names, and the return value must be a
        /// valid boolean value.
        /// </summary>
        /// <param name="variableName">Name of the variable.</param>
        /// <returns></returns>
        public delegate ExpressionValue VariableCallback(string variableName);

        /// <summary>
        /// Initializes a new instance of the <see cref="BooleanExpression" /> class.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="variableCallback">Optional callback used for resolving variables.</param>
        public BooleanExpression(string source, VariableCallback variableCallback)
        {
            // We put parens around the source so that all we have to handle
            // is evaluating sub-expressions
            string trimmedSource = source.Trim();
            // The source must not be null, since Trim is called on it. The capacity is the trimmed
            // length plus two parens; for example, " a == 1 " becomes "(a == 1)", so parsing
            // always begins by reading one parenthesized sub-expression.
            mSource = new StringBuilder(trimmedSource.Length + 2);
            mSource.Insert(0, '(');
            mSource.Insert(1, trimmedSource);
            // Index trimmedSource.Length + 1 is the current end of the buffer, so this insert
            // appends the closing paren.
            mSource.Insert(trimmedSource.Length + 1, ')');

            // We use a lower-cased version of the source for searching for
            // keywords
            mLower = new StringBuilder(mSource.ToString().ToLowerInvariant());

            // Without a callback, every variable evaluates to its own name as a String, so "abc ==
            // ABC" is true through the case-insensitive string comparison.
            mVariableCallback = variableCallback ?? new VariableCallback((name) => { return new ExpressionValue(name); });
        }

        /// <summary>
        /// Evaluates this instance.
        /// </summary>
        /// <returns></returns>
        public bool Evaluate()
        {
            // Resetting the cursor lets one instance be evaluated repeatedly; the variable
            // callback runs again on every call.
            mParsePos = 0;
            ExpressionValue result = EvaluateExpression();
            // Text left over after the wrapping parens close makes the result false. For example,
            // "a == b)" is held as "(a == b))", and the extra ")" remains unread.
            if (!IsAtEnd())
            {
                return false;
            }
            // The final value goes through GetBoolValue; for example, a bare variable resolving to
            // the String "yes" gives false, and the Int 3 gives true.
            return result.GetBoolValue();
        }

        /// <summary>
        /// Evaluates the expression, starting at the current parse position. This function
        /// may be called recursively, and will return when a close paren is found, or
        /// at the end of the string.
        /// </summary>
        /// <returns></returns>
        private ExpressionValue EvaluateExpression()
        {
            // Parse the first value in the expression
            SkipWhitespace();
            // The first operand may be a NOT, a parenthesized group, a literal or a variable;
            // GetValue decides which.
            ExpressionValue leftValue = GetValue();

            // Parse comparison operators
            while (true)
            {
                SkipWhitespace();
                // GetOperator consumes a token only when it recognizes it; on None the cursor
                // stays on whatever ended the expression, usually the closing ")".
                Operator op = GetOperator();
                ExpressionValue rightValue;
                // It's legal to have nothing but the leftVariable if
                // it is an expression in parens
                if (op == Operator.None)
                {
                    // Returning here leaves the ")" unconsumed for GetValue, which checks for it
                    // with GetCloseParen after this recursive call.
                    return leftValue;
                }

                if (op == Operator.And)
                {
                    // AND binds tighter than OR, so it only takes the next
                    // comparison as its right side
                    rightValue = EvaluateAndTerm();
                    // Folding into leftValue and looping keeps a chain of ANDs left to right. For
                    // example, "a && b == 1 || c" takes a, then b == 1 through EvaluateAndTerm,
                    // combines them, and loops to reach the ||.
                    leftValue = EvaluateAndOr(leftValue, op, rightValue);
                    continue;
                }
                if (op == Operator.Or)
                {
                    // OR operators don't get to dive down and parse
                    // the next variable, because they're processed at the
                    // top of the recursion stack
                    rightValue = EvaluateExpression();
                    // The right side is the whole rest of the sub-expression, so "a || b && c"
                    // becomes a || (b && c). In "a && b || c", a && b was already folded before
                    // the || is reached.
                    return EvaluateAndOr(leftValue, op, rightValue);
                }
                else
                {
                    // Get the right-side value
                    SkipWhitespace();
                    // Comparison operators chain left to right with no precedence among
                    // themselves; for example, "1 < 2 == true" is (1 < 2) == true, which is true.
                    rightValue = GetValue();
                }

                // Compare two variables if we're not And'ing or Or'ing
                leftValue = EvaluateCompare(leftValue, op, rightValue);
            }
        }

        /// <summary>
        /// Parses the next Boolean value, which is either explicit or implied
        /// by a variable/value being tested for truth.
        /// </summary>
        /// <returns></returns>
        private ExpressionValue GetValue()
        {
            // Starts as Unknown; each branch below either returns a parsed operand or sets a Bool.
            ExpressionValue value = new ExpressionValue();

            SkipWhitespace();

            // Not statement.
            // This must come before parens, or statements like !(...) won't
            // match the not
            if (GetNot())
            {
                // Not is inherently tied to the following word/statement. So
                // to keep with that, we store the rest of our current value
                // (whatever's left), parse the next value, then 'not' it.
                ExpressionValue nextValue = GetValue();
                // Only the single next operand is negated, so "not a == b" means (not a) == b; for
                // example, "not true == false" is false == false, which is true.
                value.SetValue(!nextValue.GetBoolValue());
                return value;
            }

            //////////
            // Parenthesis
            if (GetOpenParen())
            {
                // Expression within an expression - parse out the
                // sub-expression
                ExpressionValue exprValue = EvaluateExpression();

                // Shouldn't be any more in this sub-expression
                if (!GetCloseParen())
                {
                    // A sub-expression not followed by ")" yields false, and the cursor stays on
                    // the character that stopped it.
                    value.SetValue(false);
                    return value;
                }
                else
                {
                    return exprValue;
                }
            }

            //////////
            // Parse literals

            // Test for string literals
            int chars = PeekStringLiteral();
            if (chars > 0)
            {
                // chars counts both quotes, so the text between them is chars - 2 characters
                // starting after the opening quote; for 'abc', chars is 5 and the value is the
                // String abc.
                value.SetValue(mSource.ToString(mParsePos + 1, chars - 2));
                mParsePos += chars;
                return value;
            }

            // Test for numeric literals
            ExpressionValue foundValue;
            // Tried before the word-based checks, so a token starting with a digit or "." can
            // never be read as a variable.
            chars = PeekNumericLiteral(out foundValue);
            if (chars > 0)
            {
                value = foundValue;
                mParsePos += chars;
                return value;
            }

            // Test for boolean literals
            bool boolValue;
            // Bool literals are tested before variables, so a variable named true or false, in any
            // case, can never be looked up.
            chars = PeekBoolLiteral(out boolValue);
            if (chars > 0)
            {
                value.SetValue(boolValue);
                mParsePos += chars;
                return value;
            }

            // Test for variable values
            chars = PeekVariable(out foundValue);
            // The name passed to the callback keeps its original case from mSource, although its
            // boundaries were found in mLower.
            if (chars > 0)
            {
                value = foundValue;
                mParsePos += chars;
                return value;
            }

            // No operand was recognized, for example at a "-" or "$": the cursor does not move and
            // the operand is false.
            value.SetValue(false);
            return value;
        }

        /// <summary>
        /// Evaluates the two values and returns the logical string and result
        /// of the operator (&& or ||)
        /// </summary>
        /// <param name="leftValue">The left value.</param>
        /// <param name="rightValue">The right value.</param>
        /// <returns></returns>
        private ExpressionValue EvaluateAndOr(ExpressionValue leftValue, Operator op, ExpressionValue rightValue)
        {
            // Both operands were fully evaluated by the caller before this point, so there is no
            // short-circuit: the callback has already run for every variable on both sides.
            bool leftBool = leftValue.GetBoolValue();
            bool rightBool = rightValue.GetBoolValue();

            switch (op)
            {
                case Operator.And:
                    return new ExpressionValue(leftBool && rightBool);

                case Operator.Or:
                    return new ExpressionValue(leftBool || rightBool);
            }
            // Not reached from this class, because EvaluateAndOr is only called with And or Or.
            return new ExpressionValue(false);
        }

        /// <summary>
        /// Converts the two values to a common type so that they can be compared.
        /// </summary>
        /// <param name="leftValue"></param>
        /// <param name="rightValue"></param>
        private void PrepareCompare(ExpressionValue leftValue, ExpressionValue rightValue)
        {
            // Converts in place, so the ExpressionValue objects passed in may change type. The
            // first matching rule wins, tried in the order Bool, Int, Decimal, Date, then String.
            // Afterwards both sides always share one VT.
            if (leftValue.VT == rightValue.VT)
            {
                return;
            }

            // If one value is known to be a bool and the other is
            // interpretable as a bool, compare as bools
            bool tempBool;
            // For example, Bool true against the String "True" turns the string into Bool true.
            // The String "yes" does not parse, so that pair falls through to the later rules.
            if ((leftValue.VT == ValueType.Bool)
                    && bool.TryParse(rightValue.GetValue(), out tempBool))
            {
                rightValue.SetValue(tempBool);
                return;
            }
            if ((rightValue.VT == ValueType.Bool)
                    && bool.TryParse(leftValue.GetValue(), out tempBool))
            {
                leftValue.SetValue(tempBool);
                return;
            }
            int tempInt;
            // For example, Int 6 against the String "6" makes the right side Int 6, so 6 == "6" is
            // true.
            if ((leftValue.VT == ValueType.Int)
                    && int.TryParse(rightValue.GetValue(), out tempInt))
            {
                rightValue.SetValue(tempInt);
                return;
            }
            if ((rightValue.VT == ValueType.Int)
                    && int.TryParse(leftValue.GetValue(), out tempInt))
            {
                leftValue.SetValue(tempInt);
                return;
            }
            decimal tempDecimal;
            if ((leftValue.VT == ValueType.Decimal)
                    && decimal.TryParse(rightValue.GetValue(), out tempDecimal))
            {
                rightValue.SetValue(tempDecimal);
                return;
            }
            // Reached for Int 5 against Decimal 5.5: "5.5" is not an int and neither side is
            // Decimal on the left, so this rule turns the left into Decimal 5 and 5 < 5.5 compares
            // numerically.
            if ((rightValue.VT == ValueType.Decimal)
                    && decimal.TryParse(leftValue.GetValue(), out tempDecimal))
            {
                leftValue.SetValue(tempDecimal);
                return;
            }
            DateTime tempDate;
            // The Date rules apply only when one side is already a Date, which only the callback
            // can supply, since no literal produces a date.
            if ((leftValue.VT == ValueType.Date)
                    && DateTime.TryParse(rightValue.GetValue(), out tempDate))
            {
                rightValue.SetValue(tempDate);
                return;
            }
            if ((rightValue.VT == ValueType.Date)
                    && DateTime.TryParse(leftValue.GetValue(), out tempDate))
            {
                leftValue.SetValue(tempDate);
                return;
            }

            // Otherwise, just compare as strings
            if (leftValue.VT != ValueType.String)
            {
                leftValue.SetValue(leftValue.GetValue());
            }
            if (rightValue.VT != ValueType.String)
            {
                rightValue.SetValue(rightValue.GetValue());
            }
        }

        /// <summary>
        /// Evaluates the comparison operator on the two values.
        /// </summary>
        /// <param name="leftValue">The left value.</param>
        /// <param name="op">The operator.</param>
        /// <param name="rightValue">The right value.</param>
        /// <returns></returns>
        private ExpressionValue EvaluateCompare(ExpressionValue leftValue, Operator op, ExpressionValue rightValue)
        {
            // Make sure the two values are comparable
            PrepareCompare(leftValue, rightValue);

            switch (op)
            {
                case Operator.Eq:
                    // Switching on the left VT is enough because PrepareCompare left both sides
                    // with the same type. Eq and Ne have no Date case, so dates fall to the
                    // default and compare by their invariant-culture strings.
                    switch (leftValue.VT)
                    {
                        case ValueType.Bool:
                            return new ExpressionValue(leftValue.GetBoolValue() == rightValue.GetBoolValue());

                        case ValueType.Int:
                            return new ExpressionValue(leftValue.GetIntValue() == rightValue.GetIntValue());

                        case ValueType.Decimal:
                            return new ExpressionValue(leftValue.GetDecimalValue() == rightValue.GetDecimalValue());

                        default:
                            // Strings match ignoring case, so "Open" == "OPEN" is true.
                            return new ExpressionValue(string.Equals(leftValue.GetValue(), rightValue.GetValue(), StringComparison.InvariantCultureIgnoreCase));
                    }

                case Operator.Lt:
                    switch (leftValue.VT)
                    {
                        case ValueType.Bool:
                            // Bools order false before true, so only false < true holds.
                            return new ExpressionValue(!leftValue.GetBoolValue() && rightValue.GetBoolValue());

                        case ValueType.Int:
                            return new ExpressionValue(leftValue.GetIntValue() < rightValue.GetIntValue());

                        case ValueType.Decimal:
                            return new ExpressionValue(leftValue.GetDecimalValue() < rightValue.GetDecimalValue());

                        case ValueType.Date:
                            // Dates go back through ToDateValue, which re-parses the invariant
                            // string that GetValue produced.
                            return new ExpressionValue(ToDateValue(leftValue) < ToDateValue(rightValue));

                        default:
                            // The comparison is linguistic and ignores case; for example, "apple"
                            // < "Banana" is true.
                            return new ExpressionValue(string.Compare(leftValue.GetValue(), rightValue.GetValue(),
                                                                      StringComparison.InvariantCultureIgnoreCase) < 0);
                    }

                case Operator.Gt:
                    switch (leftValue.VT)
                    {
                        case ValueType.Bool:
                            return new ExpressionValue(leftValue.GetBoolValue() && !rightValue.GetBoolValue());

                        case ValueType.Int:
                            return new ExpressionValue(leftValue.GetIntValue() > rightValue.GetIntValue());

                        case ValueType.Decimal:
                            return new ExpressionValue(leftValue.GetDecimalValue() > rightValue.GetDecimalValue());

                        case ValueType.Date:
                            return new ExpressionValue(ToDateValue(leftValue) > ToDateValue(rightValue));

                        default:
                            return new ExpressionValue(string.Compare(leftValue.GetValue(), rightValue.GetValue(),
                                                                      StringComparison.InvariantCultureIgnoreCase) > 0);
                    }

                case Operator.Le:
                    switch (leftValue.VT)
                    {
                        case ValueType.Bool:
                            // True when both sides are equal or when false <= true; true <= false
                            // is the only false case.
                            return new ExpressionValue((leftValue.GetBoolValue() == rightValue.GetBoolValue())
                                                       || (!leftValue.GetBoolValue() && rightValue.GetBoolValue()));

                        case ValueType.Int:
                            return new ExpressionValue(leftValue.GetIntValue() <= rightValue.GetIntValue());

                        case ValueType.Decimal:
                            return new ExpressionValue(leftValue.GetDecimalValue() <= rightValue.GetDecimalValue());

                        case ValueType.Date:
                            return new ExpressionValue(ToDateValue(leftValue) <= ToDateValue(rightValue));

                        default:
                            return new ExpressionValue(string.Compare(leftValue.GetValue(), rightValue.GetValue(),
                                                                      StringComparison.InvariantCultureIgnoreCase) <= 0);
                    }

                case Operator.Ge:
                    switch (leftValue.VT)
                    {
                        case ValueType.Bool:
                            // True when both sides are equal or when true >= false; false >= true
                            // is the only false case.
                            return new ExpressionValue((leftValue.GetBoolValue() == rightValue.GetBoolValue())
                                                       || (leftValue.GetBoolValue() && !rightValue.GetBoolValue()));

                        case ValueType.Int:
                            return new ExpressionValue(leftValue.GetIntValue() >= rightValue.GetIntValue());

                        case ValueType.Decimal:
                            return new ExpressionValue(leftValue.GetDecimalValue() >= rightValue.GetDecimalValue());

                        case ValueType.Date:
                            return new ExpressionValue(ToDateValue(leftValue) >= ToDateValue(rightValue));

                        default:
                            return new ExpressionValue(string.Compare(leftValue.GetValue(), rightValue.GetValue(),
                                                                      StringComparison.InvariantCultureIgnoreCase) >= 0);
                    }

                case Operator.Ne:
                    switch (leftValue.VT)
                    {
                        case ValueType.Bool:
                            return new ExpressionValue(leftValue.GetBoolValue() != rightValue.GetBoolValue());

                        case ValueType.Int:
                            return new ExpressionValue(leftValue.GetIntValue() != rightValue.GetIntValue());

                        case ValueType.Decimal:
                            return new ExpressionValue(leftValue.GetDecimalValue() != rightValue.GetDecimalValue());

                        default:
                            return new ExpressionValue(!string.Equals(leftValue.GetValue(), rightValue.GetValue(),
                                                                      StringComparison.InvariantCultureIgnoreCase));
                    }

                // StartsWith and Contains always use the string forms, so 123 startswith 12 is
                // true even though both sides stayed Int.
                case Operator.StartsWith:
                    return new ExpressionValue(
                        leftValue.GetValue().StartsWith(rightValue.GetValue(), StringComparison.InvariantCultureIgnoreCase));

                case Operator.Contains:
                    // Both sides are lower-cased with the invariant culture and then matched
                    // ordinally, which makes the test case-insensitive; an empty right side always
                    // matches.
                    string source = leftValue.GetValue().ToLowerInvariant();
                    string target = rightValue.GetValue().ToLowerInvariant();
                    return new ExpressionValue(source.Contains(target));
            }
            // Reached only for None, And or Or, which neither caller ever passes here.
            return new ExpressionValue(false);
        }

        /// <summary>
        /// Parses a value followed by any comparison operators, stopping before
        /// an AND/OR operator or the end of the sub-expression.
        /// </summary>
        /// <returns></returns>
        private ExpressionValue EvaluateAndTerm()
        {
            SkipWhitespace();
            // Parses the right side of an AND: one operand followed by any comparisons, so "a && b
            // == 1" compares b with 1 before the AND is applied.
            ExpressionValue value = GetValue();
            while (true)
            {
                SkipWhitespace();
                // The position before the operator is saved because GetOperator consumes And and
                // Or. Rewinding lets EvaluateExpression read that same operator again and apply
                // its precedence.
                int startPos = mParsePos;
                Operator op = GetOperator();
                if ((op == Operator.None) || (op == Operator.And) || (op == Operator.Or))
                {
                    mParsePos = startPos;
                    return value;
                }
                SkipWhitespace();
                ExpressionValue rightValue = GetValue();
                // Comparisons after the operand fold left to right; for example, "b == 1 != false"
                // is (b == 1) != false.
                value = EvaluateCompare(value, op, rightValue);
            }
        }

        /// <summary>
        /// Gets the date held by a value of Date type.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        private static DateTime ToDateValue(ExpressionValue value)
        {
            // GetValue wrote the date with the invariant culture, so parsing it with the same
            // culture reads it back.
            return DateTime.Parse(value.GetValue(), System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Skips the whitespace characters from the current parse position.
        /// </summary>
        private void SkipWhitespace()
        {
            // Only spaces and tabs are skipped here; the constructor's Trim removed other
            // whitespace only at the two ends of the source.
            while ((!IsAtEnd()) && ((mSource[mParsePos] == ' ') || (mSource[mParsePos] == '\t')))
            {
                mParsePos++;
            }
        }

        /// <summary>
        /// Returns the number of characters in a word beginning at the current
        /// parse position.
        /// </summary>
        /// <returns></returns>
        private int PeekWord()
        {
            // Measures without moving the cursor. A word starts with a letter and continues with
            // letters, digits, "." or "_", read from mLower so upper-case letters also count; for
            // example, "Order.Total_2 >" gives 13.
            int chars = 0;
            if (IsAtEnd(chars))
            {
                return chars;
            }
            // A word cannot begin with a digit, "." or "_", which keeps numeric literals and words
            // apart.
            if ((mLower[mParsePos] < 'a') || (mLower[mParsePos] > 'z'))
            {
                return chars;
            }
            chars++;

            while (!IsAtEnd(chars))
            {
                char c = mLower[mParsePos + chars];
                if ((((c >= 'a') && (c <= 'z')) || ((c >= '0') && (c <= '9')) || (c == '.') || (c == '_')))
                {
                    chars++;
                    continue;
                }
                break;
            }
            return chars;
        }

        /// <summary>
        /// If a single or double quoted literal is found, returns the number of
        /// characters in the literal starting at the current parse position.
        /// </summary>
        /// <returns></returns>
        private int PeekStringLiteral()
        {
            // Measures without moving the cursor. No escape sequence exists, so the first matching
            // quote ends the literal, and the other quote kind may appear inside it, as in "it's".
            int chars = 0;
            if (IsAtEnd(chars))
            {
                return chars;
            }

            char endTag;
            if (mSource[mParsePos] == '"')
            {
                endTag = '"';
            }
            else if (mLower[mParsePos] == '\'')
            {
                endTag = '\'';
            }
            else
            {
                return 0;
            }
            chars++;

            while (true)
            {
                // An unclosed quote returns 0, so the text is never treated as a string literal
                // and the later checks try it instead.
                if (IsAtEnd(chars))
                {
                    return 0;
                }
                if (mSource[mParsePos + chars] == endTag)
                {
                    chars++;
                    return chars;
                }
                chars++;
            }
        }

        /// <summary>
        /// Returns the number of characters in a numeric literal value, starting
        /// at the current parse position.
        /// </summary>
        /// <param name="foundValue">The found value.</param>
        /// <returns></returns>
        private int PeekNumericLiteral(out ExpressionValue foundValue)
        {
            int chars = 0;
            foundValue = null;
            if (IsAtEnd(chars))
            {
                return 0;
            }

            // Look for consecutive digits, possibly with a single . for
            // a decimal
            bool haveDecimal = false;
            // Collects digits and at most one ".", stopping at the second; for example, "1.2.3"
            // reads "1.2" and leaves ".3". A lone "." fails the parse below and gives 0.
            while (true)
            {
                if (IsAtEnd(chars))
                {
                    break;
                }
                if (mSource[mParsePos + chars] == '.')
                {
                    if (haveDecimal)
                    {
                        // Only one decimal is allowed
                        break;
                    }
                    haveDecimal = true;
                }
                else if ((mSource[mParsePos + chars] < '0') || (mSource[mParsePos + chars] > '9'))
                {
                    break;
                }
                chars++;
            }
            if (chars == 0)
            {
                return 0;
            }

            // Try to parse out the value
            string val = mSource.ToString(mParsePos, chars);
            if (haveDecimal)
            {
                decimal decVal;
                // Text containing "." is parsed with the invariant culture, so "." is always taken
                // as the decimal separator.
                if (!decimal.TryParse(val, System.Globalization.NumberStyles.Number,
                                      System.Globalization.CultureInfo.InvariantCulture, out decVal))
                {
                    return 0;
                }
                foundValue = new ExpressionValue(decVal);
            }
            else
            {
                int intVal;
                // Digit runs too large for an int, such as 3000000000, become a Decimal instead.
                if (int.TryParse(val, out intVal))
                {
                    foundValue = new ExpressionValue(intVal);
                }
                else
                {
                    decimal decVal;
                    if (!decimal.TryParse(val, out decVal))
                    {
                        return 0;
                    }
                    foundValue = new ExpressionValue(decVal);
                }
            }
            return chars;
        }

        /// <summary>
        /// Returns the number of characters in a true/false keyword starting at
        /// the current parse position.
        /// </summary>
        /// <param name="foundValue">The found value.</param>
        /// <returns></returns>
        private int PeekBoolLiteral(out bool foundValue)
        {
            foundValue = false;
            int chars = PeekWord();
            // Only 4- or 5-letter words can be true or false, so longer words such as trueValue
            // fall through to PeekVariable.
            if ((chars != 4) && (chars != 5))
            {
                return 0;
            }

            string val = mLower.ToString(mParsePos, chars);
            if (val == "true")
            {
                foundValue = true;
            }
            else if (val == "false")
            {
                foundValue = false;
            }
            else
            {
                return 0;
            }
            return chars;
        }

        /// <summary>
        /// Returns the number of characters in a variable starting at the current parse
        /// position.  The variable's value is stored in foundValue.
        /// </summary>
        /// <param name="foundValue">The found value.</param>
        /// <returns></returns>
        private int PeekVariable(out ExpressionValue foundValue)
        {
            foundValue = null;
            int chars = PeekWord();
            if (chars == 0)
            {
                return 0;
            }

            string varName = mSource.ToString(mParsePos, chars);
            // The callback runs when the parser reaches each variable, even when an AND or OR
            // later discards its result. The returned object is used directly as the operand, and
            // PrepareCompare may change its type in place.
            foundValue = mVariableCallback(varName);

            return chars;
        }

        /// <summary>
        /// Gets the comparison operator from the parse position
        /// </summary>
        /// <returns></returns>
        private Operator GetOperator()
        {
            // The token is matched in mLower, so word operators ignore case: AND, Eq and
            // StartsWith all work.
            int chars = PeekOperatorToken();
            if (chars == 0)
            {
                return Operator.None;
            }

            Operator op;
            switch (mLower.ToString(mParsePos, chars))
            {
                case "==":
                case "eq":
                case "=":
                    op = Operator.Eq;
                    break;
                case "lt":
                case "<":
                    op = Operator.Lt;
                    break;
                case "gt":
                case ">":
                    op = Operator.Gt;
                    break;
                case "le":
                case "<=":
                    op = Operator.Le;
                    break;
                case "ge":
                case ">=":
                    op = Operator.Ge;
                    break;
                case "<>":
                case "!=":
                case "ne":
                    op = Operator.Ne;
                    break;
                case "&&":
                case "and":
                case "&":
                    op = Operator.And;
                    break;
                case "||":
                case "or":
                case "|":
                    op = Operator.Or;
                    break;
                case "startswith":
                    op = Operator.StartsWith;
                    break;
                case "contains":
                    op = Operator.Contains;
                    break;
                default:
                    op = Operator.None;
                    break;
            }

            // The cursor moves only for a recognized operator; an unknown word such as a variable
            // name stays unread, so the caller sees None and stops.
            if (op != Operator.None)
            {
                mParsePos += chars;
            }
            return op;
        }

        /// <summary>
        /// Returns the number of characters in the token starting at the current
        /// parse position, which make up a comparison or logic operator.
        /// </summary>
        /// <returns></returns>
        private int PeekOperatorToken()
        {
            // The three scans run in order and the first non-empty one wins. A run of "=", "<",
            // ">" or "!" is taken whole, so "<=" is one token, but so is "==!", which maps to no
            // operator.
            int chars = 0;

            // Look for equals, lt, etc.
            while ((!IsAtEnd(chars))
                   && ((mSource[mParsePos + chars] == '=')
                       || (mSource[mParsePos + chars] == '<')
                       || (mSource[mParsePos + chars] == '>')
                       || (mSource[mParsePos + chars] == '!')))
            {
                chars++;
            }
            if (chars > 0)
            {
                return chars;
            }

            // Otherwise, try to find and/or
            while ((!IsAtEnd(chars))
                   && ((mSource[mParsePos + chars] == '&')
                       || (mSource[mParsePos + chars] == '|')))
            {
                chars++;
            }
            if (chars > 0)
            {
                return chars;
            }

            // Finally, and/or as words
            chars = PeekWord();
            if (chars > 0)
            {
                return chars;
            }

            return 0;
        }

        /// <summary>
        /// Determines whether the parse position is at or after the end of the expression
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance is at the end; otherwise, <c>false</c>.
        /// </returns>
        private bool IsAtEnd()
        {
            // mSource.Length includes the two added parens, so the end is just past the wrapping
            // ")".
            return mParsePos >= mSource.Length;
        }

        /// <summary>
        /// Determines whether the parse position is at or after the end of the expression
        /// </summary>
        /// <param name="offset">Offset from the current parse position.</param>
        /// <returns>
        ///     <c>true</c> if this instance is at the end; otherwise, <c>false</c>.
        /// </returns>
        private bool IsAtEnd(int offset)
        {
            // Lets the Peek helpers look offset characters ahead without moving the cursor.
            return mParsePos + offset >= mSource.Length;
        }

        /// <summary>
        /// If the open parenthesis is at the parse position, the parse position is updated. Otherwise false is returned.
        /// </summary>
        /// <returns></returns>
        private bool GetOpenParen()
        {
            if (IsAtEnd())
            {
                return false;
            }

            if (mSource[mParsePos] == '(')
            {
                mParsePos++;
                return true;
            }
            return false;
        }

        /// <summary>
        /// If the close parenthesis is at the parse position, the parse position is updated. Otherwise false is returned.
        /// </summary>
        /// <returns></returns>
        private bool GetCloseParen()
        {
            if (IsAtEnd())
            {
                return false;
            }

            if (mSource[mParsePos] == ')')
            {
                mParsePos++;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Determines whether the parse position is at "NOT" operator (! or NOT).
        /// </summary>
        /// <returns></returns>
        private bool GetNot()
        {
            if (IsAtEnd())
            {
                return false;
            }

            // At an operand position a bare "!" is always taken as NOT and consumed.
            if (mSource[mParsePos] == '!')
            {
                mParsePos++;
                return true;
            }

            int chars = PeekWord();
            // The whole word must be exactly "not", in any case, so a variable such as notes is
            // not split into NOT and es.
            if ((chars == 3)
                && (mLower[mParsePos] == 'n')
                && (mLower[mParsePos + 1] == 'o')
                && (mLower[mParsePos + 2] == 't'))
            {
                mParsePos += 3;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Enumerates the comparison operators supported by the expression parser.
        /// </summary>
        private enum Operator
        {
            /// <summary>
            /// Returned by GetOperator when nothing matches; the cursor is then left where it was.
            /// </summary>
            None,

            /// <summary>
            /// Equal
            /// </summary>
            Eq,

            /// <summary>
            /// Not equal
            /// </summary>
            Ne,

            /// <summary>
            /// Greater than
            /// </summary>
            Gt,

            /// <summary>
            /// Greater than or equal
            /// </summary>
            Ge,

            /// <summary>
            /// Less than
            /// </summary>
            Lt,

            /// <summary>
            /// Less than or equal
            /// </summary>
            Le,

            /// <summary>
            /// Left string starts with Right string
            /// </summary>
            StartsWith,

            /// <summary>
            /// Left string must contain Right string as a portion
            /// </summary>
            Contains,

            /// <summary>
            /// Logical AND operator
            /// </summary>
            And,

            /// <summary>
            /// Logical OR operator
            /// </summary>
            Or
        }

        /// <summary>
        /// Enumerates the possible value types interpreted by the expression parser.
        /// </summary>
        public enum ValueType
        {
            /// <summary>
            /// The value is not recognized as any of the values below
            /// </summary>
            Unknown,

            /// <summary>
            /// The value is a string. String values are always compared lexicographically
            /// t otheir target values, regardless of whether the string can be parsed into
            /// another data type (such as a number).
            /// </summary>
            String,

            /// <summary>
            /// The value is a bool. A value is recognized as a bool type if it is an explicit
            /// true/false, or a string that can be parsed into a bool and is being compared
            /// to a value of known bool type.
            /// </summary>
            Bool,

            /// <summary>
            /// The value is an integer
            /// </summary>
            Int,

            /// <summary>
            /// The value is a decimal
            /// </summary>
            Decimal,

            /// <summary>
            /// The value is a date
            /// </summary>
            Date
        }

        /// <summary>
        /// The ExpressionValue class is used by the BooleanExpression parser for variable
        /// evaluation.  Values are stored originally as strings, but are evaluated in native
        /// form when the value is known to be of a given type (6 == "6", if 6 is an Int
        /// type value).
        /// </summary>
        public class ExpressionValue
        {
            /// <summary>
            /// Only the backing property matching VT is meaningful. SetValue changes VT and one
            /// property, leaving the others stale but unread.
            /// </summary>
            private string StringValue { get; set; }

            private bool BoolValue { get; set; }

            private int IntValue { get; set; }

            private decimal DecimalValue { get; set; }

            private DateTime DateValue { get; set; }

            /// <summary>
            /// Decides how every Get method reads the value; only the constructors and SetValue
            /// change it.
            /// </summary>
            public ValueType VT { get; private set; }

            /// <summary>
            /// Initializes a new instance of the <see cref="ExpressionValue" /> class.
            /// </summary>
            public ExpressionValue()
            {
                // An Unknown value reads as the empty string, false and zero.
                VT = ValueType.Unknown;
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="ExpressionValue" /> class.
            /// </summary>
            /// <param name="value">The value.</param>
            public ExpressionValue(string value)
            {
                SetValue(value);
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="ExpressionValue"/> class.
            /// </summary>
            /// <param name="value">if set to <c>true</c> [value].</param>
            public ExpressionValue(bool value)
            {
                SetValue(value);
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="ExpressionValue"/> class.
            /// </summary>
            /// <param name="value">The value.</param>
            public ExpressionValue(int value)
            {
                SetValue(value);
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="ExpressionValue"/> class.
            /// </summary>
            /// <param name="value">The value.</param>
            public ExpressionValue(decimal value)
            {
                SetValue(value);
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="ExpressionValue"/> class.
            /// </summary>
            /// <param name="value">The value.</param>
            public ExpressionValue(DateTime value)
            {
                SetValue(value);
            }

            /// <summary>
            /// Gets the value as a string.
            /// </summary>
            /// <returns></returns>
            public string GetValue()
            {
                switch (VT)
                {
                    case ValueType.Unknown:
                        return "";

                    case ValueType.String:
                        return StringValue;

                    case ValueType.Bool:
                        // bool.ToString gives "True" or "False", which bool.TryParse accepts back
                        // in PrepareCompare.
                        return BoolValue.ToString();

                    case ValueType.Int:
                        return IntValue.ToString(System.Globalization.CultureInfo.InvariantCulture);

                    case ValueType.Decimal:
                        return DecimalValue.ToString(System.Globalization.CultureInfo.InvariantCulture);

                    case ValueType.Date:
                        // Written with the invariant culture so that ToDateValue can parse it back
                        // with the same culture.
                        return DateValue.ToString(System.Globalization.CultureInfo.InvariantCulture);
                }
                return "";
            }

            /// <summary>
            /// Gets the value as a bool.
            /// </summary>
            /// <returns></returns>
            public bool GetBoolValue()
            {
                switch (VT)
                {
                    case ValueType.Unknown:
                        return false;

                    case ValueType.String:
                        bool ret;
                        // A String is true only if bool.TryParse accepts it, as with "true" in any
                        // case; anything else, including "yes" or "1", is false.
                        bool.TryParse(StringValue, out ret);
                        return ret;

                    case ValueType.Bool:
                        return BoolValue;

                    case ValueType.Int:
                        return IntValue != 0;

                    case ValueType.Decimal:
                        return DecimalValue != decimal.Zero;

                    case ValueType.Date:
                        // Any Date counts as true.
                        return true;
                }
                return false;
            }

            /// <summary>
            /// Gets the value as an int.
            /// </summary>
            /// <returns></returns>
            public int GetIntValue()
            {
                int ret = 0;
                switch (VT)
                {
                    case ValueType.Unknown:
                        return 0;

                    case ValueType.String:
                        // A String that does not parse as an int gives 0.
                        int.TryParse(StringValue, out ret);
                        return ret;

                    case ValueType.Bool:
                        return (BoolValue ? 1 : 0);

                    case ValueType.Int:
                        return IntValue;

                    case ValueType.Decimal:
                        // A Decimal is converted through its invariant string form, parsed as an
                        // int, and gives 0 when that parse fails.
                        int.TryParse(GetValue(), out ret);
                        return ret;

                    case ValueType.Date:
                        return 0;
                }
                return ret;
            }

            /// <summary>
            /// Gets the value as a decimal.
            /// </summary>
            /// <returns></returns>
            public decimal GetDecimalValue()
            {
                decimal ret = default(decimal);
                switch (VT)
                {
                    case ValueType.Unknown:
                        return decimal.Zero;

                    case ValueType.String:
                        // A String that does not parse as a decimal gives zero.
                        decimal.TryParse(StringValue, out ret);
                        return ret;

                    case ValueType.Bool:
                        return (BoolValue ? decimal.One : decimal.Zero);

                    case ValueType.Int:
                        return IntValue;

                    case ValueType.Decimal:
                        return DecimalValue;

                    case ValueType.Date:
                        return decimal.Zero;
                }
                return ret;
            }

            /// <summary>
            /// Sets the value.
            /// </summary>
            /// <param name="value">The value.</param>
            public void SetValue(string value)
            {
                // Each SetValue switches VT to its own type, which is how PrepareCompare converts
                // values in place.
                VT = ValueType.String;
                StringValue = value;
            }

            /// <summary>
            /// Sets the value.
            /// </summary>
            /// <param name="value">The value.</param>
            public void SetValue(bool value)
            {
                VT = ValueType.Bool;
                BoolValue = value;
            }

            /// <summary>
            /// Sets the value.
            /// </summary>
            /// <param name="value">The value.</param>
            public void SetValue(int value)
            {
                VT = ValueType.Int;
                IntValue = value;
            }

            /// <summary>
            /// Sets the value.
            /// </summary>
            /// <param name="value">The value.</param>
            public void SetValue(decimal value)
            {
                VT = ValueType.Decimal;
                DecimalValue = value;
            }

            /// <summary>
            /// Sets the value.
            /// </summary>
            /// <param name="value">The value.</param>
            public void SetValue(DateTime value)
            {
                VT = ValueType.Date;
                DateValue = value;
            }
        }

        /// <summary>
        /// The mSource buffer has an opening and a closing paren added around the source.
        /// This reduces the top level to a sub-expression, so only sub-expressions
        /// have to be handled.
        /// </summary>
        private readonly StringBuilder mSource;

        /// <summary>
        /// This StringBuilder object is a lowercased version of mSource. We parse out keywords
        /// using this buffer, but variables are parsed using the original source buffer.
        /// </summary>
        private readonly StringBuilder mLower;

        /// <summary>
        /// Indicates the current parse position. Should be set to zero before starting to parse.
        /// </summary>
        private int mParsePos;

        /// <summary>
        /// A callback to get the values of variables in the expression source. Should be set
        /// before starting to parse.
        /// </summary>
        private readonly VariableCallback mVariableCallback;
    }
}
