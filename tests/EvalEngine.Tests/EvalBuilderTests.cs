/*
 * Drives EvalBuilder end to end for each expression. It declares the variables, adds the
 * expression as the Result column and registers a callback that reads a fixed row. It then builds
 * and evaluates Result. The cases cover arithmetic, string functions, SQL-style CASE and CONVERT
 * forms and getutcdate, and reflection reaches EvalCompiler's private ReplaceInsensitive.
 */
using System;
using System.Collections.Generic;
using EvalEngine;
using Xunit;

namespace EvalEngine.Tests
{
    public class EvalBuilderTests
    {
        static readonly Dictionary<string, string> Row = new Dictionary<string, string> { { "Qty", "4" }, { "Name", "abc" }, { "Flag", "1" } };

        /// <summary>
        /// Column-value callback. Row holds every value as text, so Qty arrives as "4". A name
        /// missing from Row sets isNull and returns null.
        /// </summary>
        static string Value(string name, ref bool isNull)
        {
            string v;
            isNull = !Row.TryGetValue(name, out v);
            return v;
        }

        /// <summary>
        /// Each expression gets a new builder, disposed after Eval, so no compiled state carries
        /// over between cases. The type of Result decides what Eval returns.
        /// </summary>
        static object Evaluate(string expr, EVarType type = EVarType.T_STRING, bool createAppDomain = false)
        {
            var vars = new List<SVariable> {
                new SVariable { varName = "Qty", type = EVarType.T_INT },
                new SVariable { varName = "Name", type = EVarType.T_STRING },
                new SVariable { varName = "Flag", type = EVarType.T_INT },
                new SVariable { varName = "Result", type = type } };
            using (var builder = new EvalBuilder())
            {
                builder.Init("EvalTest", vars, createAppDomain);
                builder.AddColumn("Result", expr);
                builder.RegisterColValCB(Value);
                // A false result from Build fails the test with the expression in the message, so
                // a translation error is not mistaken for a wrong value.
                Assert.True(builder.Build(AppDomain.CurrentDomain.BaseDirectory), "Build failed for " + expr);
                return builder.Eval("Result");
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void BuildsAndEvaluatesColumnsThroughTheCallback(bool createAppDomain)
        {
            // Qty is declared T_INT although the callback gives the text "4", so [Qty] + 1 gives
            // 5. Both cases run with and without createAppDomain.
            Assert.Equal(5, Evaluate("[Qty] + 1", EVarType.T_INT, createAppDomain));
            Assert.Equal("cba", Evaluate("reverse([Name])", EVarType.T_STRING, createAppDomain));
        }

        [Theory]
        [InlineData("CASE [Qty] WHEN 3 THEN 'three' WHEN 4 THEN 'four' ELSE 'other' END", "four")]
        [InlineData("CASE WHEN [Qty] >= 4 THEN 'big' ELSE 'small' END", "big")]
        [InlineData("CASE WHEN [Qty] <= 3 THEN 'small' ELSE 'big' END", "big")]
        [InlineData("CASE WHEN [Qty] != 4 THEN 'other' ELSE 'four' END", "four")]
        [InlineData("CASE WHEN [Qty] <> 4 THEN 'other' ELSE 'four' END", "four")]
        [InlineData("CONVERT(VARCHAR(10), [Qty])", "4")]
        [InlineData("CONVERT(INT, '12')", 12)]
        [InlineData("CASE WHEN [Name] = 'abc' THEN 'ab' ELSE 'bc' END", "ab")]
        [InlineData("CASE WHEN [Qty] = 4 THEN 'four' ELSE 'other' END + CASE WHEN [Qty] = 3 THEN 'three' ELSE 'more' END", "fourmore")]
        [InlineData("CASE WHEN [Qty] = 4 THEN 'four' END", "four")]
        [InlineData("CONVERT(VARCHAR(10), left([Name], 2))", "ab")]
        public void TranslatesSqlForms(string expr, object expected)
        {
            // The type of the expected value picks the type of Result: 12 is an int and gets
            // T_INT, and every other case is a string.
            Assert.Equal(expected, Evaluate(expr, expected is int ? EVarType.T_INT : EVarType.T_STRING));
        }

        [Fact]
        public void GetUtcDateIsUtc()
        {
            // With T_OTHER the value comes back as a SqlDateTime.
            var value = (System.Data.SqlTypes.SqlDateTime)Evaluate("getutcdate()", EVarType.T_OTHER);
            // A result in local time would miss the one-minute window whenever the machine's
            // offset from UTC is not zero.
            Assert.True(Math.Abs((value.Value - DateTime.UtcNow).TotalMinutes) < 1);
        }

        [Fact]
        public void ReplaceKeepsASingleTrailingCharacter()
        {
            var text = new System.Text.StringBuilder("WHENa");
            // The private method is found by name with instance binding flags and invoked on a new
            // EvalCompiler. Replacing "when" in "WHENa" must match case-insensitively and keep the
            // lone trailing "a".
            typeof(EvalCompiler).GetMethod("ReplaceInsensitive", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(new EvalCompiler(), new object[] { text, "when", "x" });
            Assert.Equal("xa", text.ToString());
        }
    }
}
