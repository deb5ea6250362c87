/*
 * Compiles named computed-column expressions, written in a SQL-like dialect, into one generated C#
 * class and then evaluates any of those columns by name. EvalBuilder is the public entry point.
 * Its Init places an EvalCompiler either in a new application domain or in the current one.
 * AddColumn registers expressions, and RegisterColValCB stores the value callback. Build rewrites
 * each expression through a fixed chain of text and regex translations, compiles the class in
 * memory, and hands it the callback once, so RegisterColValCB must come before Build. Generated
 * accessors turn a null column value into ArgumentNullException, which the generated column
 * methods catch to fall back to a CASE's ELSE value.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Text;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Security;
using System.Security.Policy;
using System.Collections.Generic;
using Microsoft.CSharp;

namespace EvalEngine
{
   /// <summary>
   /// Holds one column's expression text together with the flag that decides whether its generated
   /// method first tries the column's own callback value.
   /// </summary>
   [Serializable]
   internal struct SCompExpr
   {
      internal String expression;
      /// <summary>
      /// When true, the generated method returns the column's own callback value if that value is
      /// non-null, and evaluates the expression only otherwise.
      /// </summary>
      internal Boolean attemptCB;

      internal SCompExpr(String e, Boolean cb) {
         expression = e;
         attemptCB = cb;
      }
   }

   /// <summary>
   /// Derives from MarshalByRefObject, so when EvalBuilder creates it in another application domain
   /// the caller works through a proxy; the InitializeLifetimeService override at the end keeps
   /// that proxy's lease from expiring.
   /// </summary>
   public class EvalCompiler : MarshalByRefObject
   {
      /// <summary>
      /// Held only until Build, which passes it to the generated instance; assigning it after Build
      /// does not reach that instance.
      /// </summary>
      private ValueCallbackDelegate GetValueCB;
      private String m_sEvalClassName;
      /// <summary>
      /// Keyed by column name; Dictionary.Add throws ArgumentException when the same column is
      /// added twice.
      /// </summary>
      private Dictionary<String, SCompExpr> m_dictComputedValues;
      /// <summary>
      /// Every known variable with its type; Build uses it to pick method return types, typed
      /// getters and the replacement text for bracketed references.
      /// </summary>
      private List<SVariable> m_listAllVarables;
      /// <summary>
      /// Stays null until a Build succeeds, so Eval called before that throws
      /// NullReferenceException.
      /// </summary>
      private IEvalBase m_pEvalInst;

      public EvalCompiler()
      {
         m_dictComputedValues = new Dictionary<String, SCompExpr>();
      }

      /// <summary>
      /// Build needs both values. The class name becomes a namespace-less generated class that is
      /// later looked up by that bare name, so it must be a plain C# identifier.
      /// </summary>
      public void Init(String className, List<SVariable> varList)
      {
         m_sEvalClassName = className;
         m_listAllVarables = varList;
      }

      public void AddColumn(String colName, String expr)
      {
         m_dictComputedValues.Add(colName, new SCompExpr(expr, false));
      }

      public void AddColumn(String colName, String expr, Boolean bAttemptCB)
      {
         m_dictComputedValues.Add(colName, new SCompExpr(expr, bAttemptCB));
      }

      /// <summary>
      /// Returns false both when compilation reports anything and when the instance cannot be
      /// created or cast; the compiler messages themselves are not passed on. EvalEngine.dll must
      /// sit in currentDirectory, because the generated class implements IEvalBase and uses
      /// ValueCallbackDelegate from it.
      /// </summary>
      public Boolean Build(String currentDirectory)
      {
         Boolean bSuccess = false;
         using (CSharpCodeProvider cProv = new CSharpCodeProvider()) {

            CompilerParameters cp = new CompilerParameters();
            // The in-memory assembly loads into the domain this compiler runs in, so with
            // EvalBuilder's separate domain it is discarded when that domain unloads.
            cp.GenerateInMemory = true;
            cp.GenerateExecutable = false;
            cp.ReferencedAssemblies.Add("System.dll");
            cp.ReferencedAssemblies.Add("System.Data.dll");
            cp.ReferencedAssemblies.Add("System.Xml.dll");
            cp.ReferencedAssemblies.Add(System.IO.Path.Combine(currentDirectory, "EvalEngine.dll"));

            StringBuilder classBuilder = new StringBuilder();
            StringBuilder evalBuilder = new StringBuilder();

            classBuilder.Append("using System;\n");
            classBuilder.Append("using System.Text;\n");
            // No namespace is emitted, which is why GetType(m_sEvalClassName) below can find the
            // type by the bare class name.
            classBuilder.Append(String.Format("class {0} : MarshalByRefObject, EvalEngine.IEvalBase\n",
               m_sEvalClassName));
            classBuilder.Append("{\n");

            // Eval clears the one-entry cache first, so a value fetched during an earlier Eval
            // call, for example for a previous row, is never reused.
            evalBuilder.Append("public object Eval(string varName) \n");
            evalBuilder.Append("{ \n");
            evalBuilder.Append("this.lastCallbackVariable = null;\n");
            evalBuilder.Append("switch(varName) { \n");

            // Each column yields a private method plus a switch case keyed by the exact column
            // name, for example column "[Unit Price]" gets method UnitPrice() and case "[Unit
            // Price]".
            foreach (KeyValuePair<String, SCompExpr> kvp in m_dictComputedValues) {
               String methodName = BuildGetMethodName(kvp.Key);

               classBuilder.Append(BuildColumnMethodText(kvp.Key, methodName, kvp.Value.expression, kvp.Value.attemptCB));

               evalBuilder.Append(String.Format("case \"{0}\": \n", kvp.Key));
               evalBuilder.Append(String.Format(" return {0}();\n", methodName));

            }

            // A name that is not a registered column reaches this default branch and throws from
            // the generated Eval.
            evalBuilder.Append("default: throw new Exception(); \n"); //shouldn't happen
            evalBuilder.Append("} \n");
            evalBuilder.Append("}\n");

            classBuilder.Append(evalBuilder);
            // The helpers, the callback field and the cache fields go after Eval but inside the
            // class, since the column methods call them.
            AddSupportMethods(classBuilder);

            classBuilder.Append("}\n");

            CompilerResults cr = null;
            cr = cProv.CompileAssemblyFromSource(cp, classBuilder.ToString());
            // CompilerResults.Errors also collects warnings, so only errors leave bSuccess false.
            if (!cr.Errors.HasErrors && cr.CompiledAssembly != null) {
               Type genType = cr.CompiledAssembly.GetType(m_sEvalClassName);
               // A failed CreateInstance, a failed cast to IEvalBase or a failing SetValueCallback
               // is swallowed, and Build then returns false.
               try {
                  if (genType != null) {

                     m_pEvalInst = (IEvalBase)cr.CompiledAssembly.CreateInstance(genType.FullName);
                     // The only place the callback reaches the generated code.
                     m_pEvalInst.SetValueCallback(GetValueCB);
                     bSuccess = true;
                  }
               }
               catch {
                  //nothing to do here
               }
            }
         }
         return bSuccess;
      }

      public void RegisterColValCB(ValueCallbackDelegate d)
      {
         GetValueCB = d;
      }

      public Object Eval(String colName)
      {
         return m_pEvalInst.Eval(colName);
      }

      /// <summary>
      /// The translation order matters. Quote conversion runs before null checks and GUID wrapping,
      /// which expect double quotes. IS NULL and IS NOT NULL run before the bare NULL replacement,
      /// because both contain NULL. CASE runs before CONVERT. Bracketed variables are replaced
      /// last, because the null-check and CASE steps match on the brackets. The searched and simple
      /// CASE steps rewrite cleanedExpr in place and return ELSE text that becomes a catch
      /// fallback.
      /// </summary>
      protected String BuildColumnMethodText(String varName, String varMethodName, String expr, Boolean attemptCB)
      {
         StringBuilder methodBuilder = new StringBuilder();
         // Before the steps below, only upper-case AND and OR with one space on each side become
         // && and ||; other spellings are left as written.
         StringBuilder cleanedExpr = new StringBuilder(expr);

         //cleanup, remove noise data
         cleanedExpr.Replace(" AND ", " && ");
         cleanedExpr.Replace(" OR ", " || ");
         // Drops the N prefix of Unicode literals so the quote translation sees an ordinary
         // single-quoted literal.
         cleanedExpr.Replace("N'", "'");
         TranslateSingleQuotesToDouble(cleanedExpr);
         
         TranslateNullChecks(cleanedExpr);
         TranslateNotNullChecks(cleanedExpr);

         //determine final type;
         SVariable varEntry = FindVariableEntry(varName);
         // Throws ArgumentOutOfRangeException when the column is not in the variable list, so
         // every computed column must also be declared there.
         EVarType expressionType = varEntry.type;

            // Any NULL still present becomes a call that always throws ArgumentNullException; the
            // return type matches int columns or everything else, so the call type-checks inside
            // ternaries and the catch fallbacks below can handle it.
            switch (expressionType) {
               case EVarType.T_INT:
               case EVarType.T_INT64:
                  cleanedExpr.Replace("NULL", "ThrowNullReturnInt()");
                  break;
               default:
                  cleanedExpr.Replace("NULL", "ThrowNullReturnString()");
                  break;
            }


         // Runs after the NULL step; for hex literals see TranslateBinaryStrings.
         TranslateBinaryStrings(cleanedExpr); 
         //foreach sorting by strings
         Regex colCollationRegex = new Regex(@"collate [a-zA-Z0-9_]*", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
         // Strips collation clauses such as "collate Latin1_General_CI_AS" without regard to case,
         // since ordering is done in memory.
         cleanedExpr = new StringBuilder(colCollationRegex.Replace(cleanedExpr.ToString(), ""));


         //special guid regex fix
         Regex guidRegex = new Regex(@"""[a-zA-Z0-9]{8}-[a-zA-Z0-9]{4}-[a-zA-Z0-9]{4}-[a-zA-Z0-9]{4}-[a-zA-Z0-9]{12}""");
         // After quote conversion a GUID literal is double-quoted, so
         // "01234567-89ab-cdef-0123-456789abcdef" becomes new SqlGuid(new Guid("...")) and
         // compares as a SqlGuid.
         foreach (Match m in guidRegex.Matches(cleanedExpr.ToString())) {
            cleanedExpr.Replace(m.Value, "new System.Data.SqlTypes.SqlGuid(new Guid(" + m.Value + "))");
         }

         // The returned ELSE text gets its variables replaced separately, because it is pasted
         // into a catch block outside the main expression.
         StringBuilder searchedCaseRetVal = new StringBuilder(TranslateSearchedCase(cleanedExpr));
         ReplaceVariables(searchedCaseRetVal);

         // Runs on text that the searched CASE step has already rewritten, so only CASE forms with
         // an operand remain for it to match.
         StringBuilder simpleCaseRetVal = new StringBuilder(TranslateSimpleCase(cleanedExpr));
         ReplaceVariables(simpleCaseRetVal);

         // A CASE without ELSE ends in ThrowNullReturnInt(); a column that is not int takes the
         // string form, as in the NULL step above.
         if (expressionType != EVarType.T_INT && expressionType != EVarType.T_INT64) {
            cleanedExpr.Replace("ThrowNullReturnInt()", "ThrowNullReturnString()");
         }

         // Runs after the CASE steps so CONVERT calls inside CASE branches are rewritten in their
         // new positions.
         TranslateConverts(cleanedExpr);

         ReplaceVariables(cleanedExpr);

         String typeName = GetMethodTypeString(varName);
         // IsNotNull and the typed getter read the same column back to back, so the one-entry
         // cache makes them cost a single callback.
         if (attemptCB) {
            methodBuilder.Append("private " + typeName + " " + varMethodName + "()\n");
            methodBuilder.Append("{\n");
            methodBuilder.Append("   if(IsNotNull(\"" + varName + "\")) {\n");
            methodBuilder.Append("      return " + GetValueCallbackHelperMethodName(varEntry) + ";\n");
            methodBuilder.Append("   }\n");
            methodBuilder.Append("   return (" + typeName + ")(" + cleanedExpr.ToString() + ");\n");
            methodBuilder.Append("}\n");
         }
         else if (searchedCaseRetVal.Length > 0) {
            methodBuilder.Append("private " + typeName + " " + varMethodName + "()\n");
            methodBuilder.Append("{\n");
            methodBuilder.Append("   try {\n");
            methodBuilder.Append("      return (" + typeName + ")(" + cleanedExpr.ToString() + ");\n");
            methodBuilder.Append("   }catch(ArgumentNullException) {\n");
            methodBuilder.Append("      return " + searchedCaseRetVal.ToString() + ";\n");
            methodBuilder.Append("   }\n");
            methodBuilder.Append("}\n");
         }
         else if (simpleCaseRetVal.Length > 0) {
            methodBuilder.Append("private " + typeName + " " + varMethodName + "()\n");
            methodBuilder.Append("{\n");
            methodBuilder.Append("   try {\n");
            methodBuilder.Append("      return (" + typeName + ")(" + cleanedExpr.ToString() + ");\n");
            methodBuilder.Append("   }catch(ArgumentNullException) {\n");
            methodBuilder.Append("      return " + simpleCaseRetVal.ToString() + ";\n");
            methodBuilder.Append("   }\n");
            methodBuilder.Append("}\n");
         }
         else {
            // With no fallback, an ArgumentNullException from a null read propagates out of Eval
            // to the caller.
            methodBuilder.Append("private " + typeName + " " + varMethodName + "()\n");
            methodBuilder.Append("{\n");
            methodBuilder.Append("   return (" + typeName + ")(" + cleanedExpr.ToString() + ");\n");
            methodBuilder.Append("}\n");
         }

         return methodBuilder.ToString();
      }

      /// <summary>
      /// Returns "object" when the name is unknown or its type is none of the three listed, so the
      /// generated method then returns object.
      /// </summary>
      protected String GetMethodTypeString(String varName)
      {
         String typeName = "object";
         foreach (SVariable var in m_listAllVarables) {
            if (var.varName == varName) {
               switch (var.type) {
                  case EVarType.T_INT:
                     typeName = "int";
                     break;
                  case EVarType.T_INT64:
                     typeName = "System.Int64";
                     break;
                  case EVarType.T_STRING:
                     typeName = "string";
                     break;
               }
               break;
            }
         }

         return typeName;
      }

      /// <summary>
      /// SVariable is held in a nullable so that "not found" differs from a default struct; the
      /// first entry with a matching name wins.
      /// </summary>
      protected SVariable FindVariableEntry(String varName)
      {
         SVariable? var = null;

         foreach (SVariable v in m_listAllVarables) {
            if (v.varName == varName) {
               var = v;
               break;
            }
         }

         if (var.HasValue) {
            return var.Value;
         }

         throw new ArgumentOutOfRangeException();
      }

      /// <summary>
      /// Produces call text such as GetIntValue("Qty"); every type other than the two integer types
      /// is read as a string.
      /// </summary>
      protected String GetValueCallbackHelperMethodName(SVariable var)
      {
         String methodName;

         switch (var.type) {
            case EVarType.T_INT:
               methodName = "GetIntValue";
               break;
            case EVarType.T_INT64:
               methodName = "GetInt64Value";
               break;
            case EVarType.T_STRING:
              methodName = "GetStringValue";
               break;
            default:
               methodName = "GetStringValue";
               break;
         }

         return methodName + "(\"" + var.varName + "\")";
      }

      /// <summary>
      /// Rewrites each bracketed reference, case-insensitive and with optional blanks inside the
      /// brackets. A reference to another computed column becomes a call to that column's method,
      /// so columns can build on each other. Any other reference becomes a typed callback read. For
      /// example "[ Qty ]", an int column that is not computed, becomes GetIntValue("Qty").
      /// </summary>
      protected void ReplaceVariables(StringBuilder cleanedExpr)
      {
         //replace variables
         String replText;
         /*retrieve variable.  If the variable is an eval'd variable.. call other helper as it might be a callback var..
          * if not a callback var..
         */
         foreach (SVariable var in m_listAllVarables) {
            if (m_dictComputedValues.ContainsKey(var.varName)) {
               replText = BuildGetMethodName(var.varName) + "()";
            }
            else {
               replText = GetValueCallbackHelperMethodName(var);
            }
            Regex VariableNameRegex = new Regex(@"\[(\s*?)?" + var.varName + @"(\s*?)?]", RegexOptions.IgnoreCase);
            Match m = VariableNameRegex.Match(cleanedExpr.ToString());
            while (m.Success) {
               cleanedExpr.Remove(m.Index, m.Length);
               cleanedExpr.Insert(m.Index, replText);
               // Scanning resumes after the inserted text, so each pass moves forward through the
               // builder.
               m = VariableNameRegex.Match(cleanedExpr.ToString(), m.Index + replText.Length);
            }
         }
      }

      /// <summary>
      /// Matches each lazy run from one single quote to the next and turns its quotes into double
      /// quotes. Matches of exactly three characters, such as 'x', are kept as C# char literals,
      /// which charindex expects. So 'abc' becomes "abc", while an empty '' becomes "".
      /// </summary>
      protected void TranslateSingleQuotesToDouble(StringBuilder cleanedExpr)
      {
         Regex singleQuoteWithinExprRegex = new Regex(@"'(\S|\s)*?'", RegexOptions.IgnoreCase);
         Match singleQuoteInExprMatch = singleQuoteWithinExprRegex.Match(cleanedExpr.ToString());
         while (singleQuoteInExprMatch.Success) {
            if (singleQuoteInExprMatch.Length != 3) {
               StringBuilder temp = new StringBuilder(singleQuoteInExprMatch.Value);
               temp.Replace('\'', '"');
               cleanedExpr.Remove(singleQuoteInExprMatch.Index, singleQuoteInExprMatch.Length);
               cleanedExpr.Insert(singleQuoteInExprMatch.Index, temp.ToString());
            }
            // The replacement has the same length as the match, so index plus length still points
            // just past the rewritten literal.
            singleQuoteInExprMatch = singleQuoteWithinExprRegex.Match(cleanedExpr.ToString(), singleQuoteInExprMatch.Index + singleQuoteInExprMatch.Length);
         }
      }

      /// <summary>
      /// Turns "[Qty] IS NULL " into IsNull("Qty") so the name is passed as a string. The pattern
      /// needs a whitespace character after NULL and no blanks inside the name, so "IS NULL" at the
      /// very end of the text or a name with an inner space is left as is. The quoted name has no
      /// brackets, so ReplaceVariables leaves it alone.
      /// </summary>
      protected void TranslateNullChecks(StringBuilder cleanedExpr)
      {
         //<expression> [IS] NULL 
         Regex isNullRegex = new Regex(@"\[(\s)*?(?<expression>(\S)+?)(\s)*?](\s)+?IS NULL\s", RegexOptions.IgnoreCase);
         Match isNullMatch = isNullRegex.Match(cleanedExpr.ToString());
         while (isNullMatch.Success) {
            int searchIndex = isNullMatch.Index;
            //get all variables used
            Group enclosedExpressionGroup = isNullMatch.Groups["expression"];
            if (enclosedExpressionGroup.Captures.Count == 1) {
               Capture enclosedExpression = enclosedExpressionGroup.Captures[0];
               String newExpression = "IsNull(\"" + enclosedExpression + "\") ";
               cleanedExpr.Remove(isNullMatch.Index, isNullMatch.Length);
               cleanedExpr.Insert(isNullMatch.Index, newExpression);
               // Resumes just after the inserted call, so the rewritten text is not scanned again.
               searchIndex += newExpression.Length;
            }
            else {
               searchIndex += isNullMatch.Length;
            }
            isNullMatch = isNullRegex.Match(cleanedExpr.ToString(), searchIndex);
         }

      }

      /// <summary>
      /// Same scheme as TranslateNullChecks, for example "[Qty] IS NOT NULL " becomes
      /// IsNotNull("Qty"); the IS NULL pattern cannot match this form because NOT sits between IS
      /// and NULL.
      /// </summary>
      protected void TranslateNotNullChecks(StringBuilder cleanedExpr)
      {
         //<expression> IS NOT NULL 
         Regex notNullRegex = new Regex(@"\[(\s)*?(?<expression>(\S)+?)(\s)*?](\s)+?IS NOT NULL\s", RegexOptions.IgnoreCase);
         Match notNullMatch = notNullRegex.Match(cleanedExpr.ToString());
         while (notNullMatch.Success) {
            int searchIndex = notNullMatch.Index;
            //get all variables used
            Group enclosedExpressionGroup = notNullMatch.Groups["expression"];
            if (enclosedExpressionGroup.Captures.Count == 1) {
               Capture enclosedExpression = enclosedExpressionGroup.Captures[0];
               String newExpression = "IsNotNull(\"" + enclosedExpression + "\") ";
               cleanedExpr.Remove(notNullMatch.Index, notNullMatch.Length);
               cleanedExpr.Insert(notNullMatch.Index, newExpression);
               searchIndex += newExpression.Length;
            }
            else {
               searchIndex += notNullMatch.Length;
            }
            notNullMatch = notNullRegex.Match(cleanedExpr.ToString(), searchIndex);
         }

      }

      /// <summary>
      /// Wraps hex literals such as 0x0A1B as BuildSqlBinary("0x0A1B") so they compare as
      /// SqlBinary. The pattern optionally takes an adjacent &amp;, | or ^. When one is present, as
      /// in "[Flags] &amp; 0x04", the literal stays a plain C# integer so bitwise operations still
      /// work.
      /// </summary>
      protected void TranslateBinaryStrings(StringBuilder cleanedExpr)
      {
			Regex binaryStringRegex = new Regex(@"[\|&\^]?[\s\(]*?(?<expression>(0x[0-9A-Fa-f]*))[\s\)]*?[\|&\^]?", RegexOptions.IgnoreCase);
         String functionCallPrefix = "BuildSqlBinary(\"";
         String functionCallSuffix = @""")";
         Match binaryStringMatch = binaryStringRegex.Match(cleanedExpr.ToString());

         while (binaryStringMatch.Success) {
            int searchIndex = binaryStringMatch.Index;

            //get all variables used
            Group binaryStringGroup = binaryStringMatch.Groups["expression"];
            if (binaryStringGroup.Captures.Count == 1 && !binaryStringMatch.Value.Contains("&") && !binaryStringMatch.Value.Contains("|") && !binaryStringMatch.Value.Contains("^")) {
               Capture binaryStringCapture = binaryStringGroup.Captures[0];
               // The suffix is inserted first so the capture index is still correct when the
               // prefix goes in.
               cleanedExpr.Insert(binaryStringCapture.Index + binaryStringCapture.Length, functionCallSuffix);
               cleanedExpr.Insert(binaryStringCapture.Index, functionCallPrefix);
               searchIndex += binaryStringMatch.Length + functionCallPrefix.Length + functionCallSuffix.Length;
            }
            else {
               searchIndex += binaryStringMatch.Length;
            }
            binaryStringMatch = binaryStringRegex.Match(cleanedExpr.ToString(), searchIndex);
         }
      }

      /// <summary>
      /// Rewrites "CASE x WHEN 1 THEN a WHEN 2 THEN b ELSE c END" into "(( x == 1 ) ? a : ( x ==
      /// 2 ) ? b : c )", a chain of ternaries like the searched CASE. The returned text is the ELSE value with
      /// ELSE removed; when several CASE expressions have one, the last wins, and an empty string
      /// means there was none.
      /// </summary>
      protected String TranslateSimpleCase(StringBuilder cleanedExpr)
      {
         int searchIndex = 0;
         Regex searchedCaseRegex = new Regex(@"CASE\s+?(?<statement>\s|\S)+?\s+?(?<when>WHEN\s(?<whenentry>\s|\S)+?\sTHEN\s(\s|\S)+?\s)+(?<else>ELSE\s(?<elseentry>\s|\S)+?\s)?END", RegexOptions.IgnoreCase);
         StringBuilder elseReturn = new StringBuilder();

         Match matchSearchCase = searchedCaseRegex.Match(cleanedExpr.ToString());
         while (matchSearchCase.Success) {
            StringBuilder replacementBuilder = new StringBuilder();
            StringBuilder replacementMethodExpression = new StringBuilder();

            //handle the statement (what we're comparing..)
            Group statementGroup = matchSearchCase.Groups["statement"];
            // The group repeats one character at a time, so the operand is all its captures.
            String statement = "";
            foreach (Capture statementCapture in statementGroup.Captures) {
               statement += statementCapture;
            }
            replacementMethodExpression.Append("(");


            //<case> blocks
            Group caseBlock = matchSearchCase.Groups["when"];
            foreach (Capture c in caseBlock.Captures) {
               replacementBuilder.Remove(0, replacementBuilder.Length);
               replacementBuilder.Append(c);
               // ReplaceInsensitive changes every occurrence, including ones inside the captured
               // values.
               ReplaceInsensitive(replacementBuilder, "WHEN", "( " + statement + " == ");
               ReplaceInsensitive(replacementBuilder, "THEN", ") ? ");
               replacementBuilder.Append(" : ");
               replacementMethodExpression.Append(replacementBuilder);
            }

            //<else> block
            Group elseBlock = matchSearchCase.Groups["else"];
            foreach (Capture c in elseBlock.Captures) {
               replacementBuilder.Remove(0, replacementBuilder.Length);
               replacementBuilder.Append(c);
               elseReturn.Remove(0, elseReturn.Length);
               elseReturn.Append(replacementBuilder.ToString());
               ReplaceInsensitive(elseReturn, "ELSE", "");


               ReplaceInsensitive(replacementBuilder, "ELSE", "");
               replacementMethodExpression.Append(replacementBuilder);
            }
            if (elseBlock.Captures.Count == 0) {
               replacementMethodExpression.Append(" ThrowNullReturnInt() ");
            }
            replacementMethodExpression.Append(") ");

            // Resumes after the inserted ternary text, so a CASE is never matched twice.
            searchIndex = matchSearchCase.Index + replacementMethodExpression.Length;

            //remove the selected portion, and insert the replacement text
            cleanedExpr.Remove(matchSearchCase.Index, matchSearchCase.Length);
            cleanedExpr.Insert(matchSearchCase.Index, replacementMethodExpression);


            matchSearchCase = searchedCaseRegex.Match(cleanedExpr.ToString(), searchIndex);
         }

         return elseReturn.ToString();
      }

      /// <summary>
      /// Turns a searched CASE into a chain of ternaries. For example CASE WHEN [a] = 1 THEN "x"
      /// WHEN [a] = 2 THEN "y" ELSE "z" END becomes roughly (( [a] == 1 ) ? "x" : ( [a] == 2 ) ? "y"
      /// : "z"). The returned text is the ELSE value with ELSE removed, or an empty string when
      /// there is no ELSE; when several CASE expressions have one, the last wins.
      /// </summary>
      protected String TranslateSearchedCase(StringBuilder cleanedExpr)
      {
         int searchIndex = 0;
         Regex searchedCaseRegex = new Regex(@"CASE\s+?(?<when>WHEN\s(\s|\S)+?\sTHEN\s(\s|\S)+?\s)+(?<else>ELSE\s(\s|\S)+?\s)?END", RegexOptions.IgnoreCase);
         StringBuilder elseReturn = new StringBuilder();

         Match matchSearchCase = searchedCaseRegex.Match(cleanedExpr.ToString());
         while (matchSearchCase.Success) {
            StringBuilder replacementBuilder = new StringBuilder();
            StringBuilder replacementMethodExpression = new StringBuilder();

            //<case> blocks
            Group caseBlock = matchSearchCase.Groups["when"];
            foreach (Capture c in caseBlock.Captures) {
               replacementBuilder.Remove(0, replacementBuilder.Length);
               replacementBuilder.Append(c);

               // Both lookups ignore case; only the = signs before THEN, that is in the condition,
               // get doubled, and not those of <=, >= and != (<> becomes !=).
               int thenPos = replacementBuilder.ToString().IndexOf("THEN", System.StringComparison.CurrentCultureIgnoreCase);
               if (thenPos > 0) {
                  replacementBuilder.Replace("<>", "!=", 0, thenPos);
               }
               int eqPos = replacementBuilder.ToString().IndexOf("=", System.StringComparison.CurrentCultureIgnoreCase);

               if (thenPos > 0) {
                  while (eqPos > 0) {
                     if (eqPos >= thenPos) {
                        break;
                     }

                     // Inserting a second = turns "=" into "==". eqPos and thenPos both shift by
                     // one, and the next search starts beyond the pair.
                     if ("<>!".IndexOf(replacementBuilder[eqPos - 1]) < 0) {
                        replacementBuilder.Insert(eqPos, @"=");
                        eqPos++;
                        thenPos++;
                     }
                     eqPos = replacementBuilder.ToString().IndexOf("=", eqPos + 1, System.StringComparison.CurrentCultureIgnoreCase);
                  }

               }

               // The first WHEN opens the condition with "(", and each later WHEN continues the
               // chain with " : ( ".
               if (replacementMethodExpression.Length > 0) {
                  ReplaceInsensitive(replacementBuilder, "WHEN", " : ( ");
               }
               else {
                  ReplaceInsensitive(replacementBuilder, "WHEN", "(");
               }

               ReplaceInsensitive(replacementBuilder, "THEN", ") ? ");
               replacementMethodExpression.Append(replacementBuilder);
            }

            //<else> block
            Group elseBlock = matchSearchCase.Groups["else"];
            // With no ELSE, the chain ends in ThrowNullReturnInt() (ThrowNullReturnString() for a
            // column that is not int), so when no WHEN matches an ArgumentNullException is thrown.
            if (elseBlock.Captures.Count == 1) {
               Capture c = elseBlock.Captures[0];
               replacementBuilder.Remove(0, replacementBuilder.Length);
               replacementBuilder.Append(c);
               elseReturn.Remove(0, elseReturn.Length);
               elseReturn.Append(replacementBuilder.ToString());
               ReplaceInsensitive(elseReturn, "ELSE", "");


               ReplaceInsensitive(replacementBuilder, "ELSE", " : ");
               replacementMethodExpression.Append(replacementBuilder);
            }
            else {
               replacementMethodExpression.Append(" : ThrowNullReturnInt() ");
            }
            // Wrapped as the simple CASE is, so text around the CASE does not join its last branch.
            replacementMethodExpression.Insert(0, "(").Append(") ");

            // Resumes after the inserted ternary, so nested text already rewritten is skipped.
            searchIndex = matchSearchCase.Index + replacementMethodExpression.Length;
            //remove the selected portion, and insert the replacement text
            cleanedExpr.Remove(matchSearchCase.Index, matchSearchCase.Length);
            cleanedExpr.Insert(matchSearchCase.Index, replacementMethodExpression);


            matchSearchCase = searchedCaseRegex.Match(cleanedExpr.ToString(), searchIndex);
         }

         return elseReturn.ToString();
      }

      /// <summary>
      /// Rewrites CONVERT(type, value[, style]) calls. The statement group takes the rest of the
      /// text. The loop counts parentheses to find the one that closes CONVERT, sets searchEnd just
      /// past it, and cuts the value at the last comma seen before it outside nested parentheses. For example
      /// "CONVERT(NVARCHAR, [Qty])" becomes "([Qty]).ToString()", and "CONVERT(bit, [A], 1)"
      /// becomes "([A])".
      /// </summary>
      protected void TranslateConverts(StringBuilder cleanedExpr)
      {
         int searchIndex = 0;
         Regex convertFunRegex = new Regex(@"CONVERT\s*\(\s*\[?\s*(?<type>\S+?)\s*\]?\s*,\s*(?<statement>.*)", RegexOptions.IgnoreCase);

         Match matchFunConvert = convertFunRegex.Match(cleanedExpr.ToString());
         while (matchFunConvert.Success) {
            StringBuilder conversionString = new StringBuilder();

            Group typeBlock = matchFunConvert.Groups["type"];
            Group statementBlock = matchFunConvert.Groups["statement"];
            // searchIndex is not advanced after a rewrite; the rewritten CONVERT is gone, so
            // searching again from the start finds the next one.
            if (typeBlock.Captures.Count == 1 && statementBlock.Captures.Count == 1) {
               String convertTargetType = typeBlock.Captures[0].ToString().ToUpper().Split('(')[0];
               Capture convertSourceStatement = statementBlock.Captures[0];
               String convertSourceStatementStr = convertSourceStatement.ToString();

               int nestingCount = 0;
               int searchEnd = -1;
               int indexOfComma = -1;
               for (int i = 0; i < convertSourceStatementStr.Length; i++) {
                  if (convertSourceStatementStr[i] == '(') {
                     nestingCount++;
                     continue;
                  }
                  else if (convertSourceStatementStr[i] == ')') {
                     nestingCount--;
                     if (nestingCount >= 0) {
                        continue;
                     }
                     searchEnd = i + 1;
                     if (indexOfComma != -1) {
                        break;
                     }
                     // With no comma before the closing parenthesis, the value runs up to that
                     // parenthesis.
                     indexOfComma = i;
                     break;


                  }
                  else if (convertSourceStatementStr[i] == ',' && nestingCount == 0) {
                     indexOfComma = i;
                  }

               }

               convertSourceStatementStr = convertSourceStatementStr.Substring(0, indexOfComma).Trim();
               if (convertTargetType == "BIT") {
                  //all we care about is convert(..., 1) as we need to convert this to non-null
                  conversionString.AppendFormat("({0})", convertSourceStatementStr);
               }
               else if (convertTargetType.EndsWith("CHAR")) {
                  conversionString.AppendFormat("({0}).ToString()", convertSourceStatementStr);
               }
               else if (convertTargetType.EndsWith("INT")) {
                  conversionString.AppendFormat(convertTargetType == "BIGINT" ? "Convert.ToInt64({0})" : "Convert.ToInt32({0})", convertSourceStatementStr);
               }
               else {
                  conversionString.AppendFormat("({0})", convertSourceStatementStr);
               }

               //remove the selected portion, and insert the replacement text
               cleanedExpr.Remove(matchFunConvert.Index, searchEnd + convertSourceStatement.Index - matchFunConvert.Index);
               cleanedExpr.Insert(matchFunConvert.Index, conversionString);
            }
            else {
               searchIndex = matchFunConvert.Index + 1;
            }

            matchFunConvert = convertFunRegex.Match(cleanedExpr.ToString(), searchIndex);
         }

      }

      /// <summary>
      /// Expression text is pasted into the generated class as is, so each T-SQL function it may
      /// call exists here in lower and upper case. The rest supports the column methods: typed
      /// callback getters, the null-throwing helpers, IEvalBase.SetValueCallback, the lifetime
      /// override and the one-entry callback cache.
      /// </summary>
      protected void AddSupportMethods(StringBuilder str)
      {
         //these method naming conventions match up with transact funcions with severe case changes to facilitate
         //standard c# member naming conventions

         str.Append("private System.Data.SqlTypes.SqlDateTime getutcdate()\n");
         str.Append("{\n");
         str.Append("\treturn new System.Data.SqlTypes.SqlDateTime(DateTime.UtcNow);\n");
         str.Append("}\n");

         // Returns a 1-based position, or 0 when the character is absent, because IndexOf gives
         // -1; for example charindex('b', "abc") returns 2.
         str.Append("private int charindex(char c, string searchStr)\n");
         str.Append("{\n");
         str.Append("\treturn (searchStr.IndexOf(c) + 1);\n");
         str.Append("}\n");
         str.Append("private int CHARINDEX(char c, string searchStr)\n");
         str.Append("{\n");
         str.Append("\treturn charindex(c, searchStr);\n");
         str.Append("}\n");

         // Both right and left rely on Substring, so a count larger than the string throws
         // ArgumentOutOfRangeException inside the generated code.
         str.Append("private string right(string srcString, int count)\n");
         str.Append("{\n");
         str.Append("\treturn srcString.Substring(srcString.Length - count);\n");
         str.Append("}\n");
         str.Append("private string RIGHT(string srcString, int count)\n");
         str.Append("{\n");
         str.Append("\treturn right(srcString, count);\n");
         str.Append("}\n");

         str.Append("private string left(string srcString, int count)\n");
         str.Append("{\n");
         str.Append("\treturn srcString.Substring(0, count);\n");
         str.Append("}\n");
         str.Append("private string LEFT(string srcString, int count)\n");
         str.Append("{\n");
         str.Append("\treturn left(srcString, count);\n");
         str.Append("}\n");


         //reverse function.. needs to recast all characters NOT Bytes..
         str.Append("private string reverse(string str)\n");
         str.Append("{\n");
         // Inserting each character at index 0 builds the result back to front, so "abc" becomes
         // "cba".
         str.Append("\tStringBuilder sb = new StringBuilder();\n");
         str.Append("\tforeach (char c in str)\n");
         str.Append("\t{\n");
         str.Append("\t\tsb.Insert(0, c);\n");
         str.Append("\t}\n");
         str.Append("\n");
         str.Append("\treturn sb.ToString();\n");
         str.Append("}\n");
         str.Append("private string REVERSE(string src)\n");
         str.Append("{\n");
         str.Append("\treturn reverse(src);\n");
         str.Append("}\n");

         // Each call yields a fresh GUID, so an expression using newid gives a different value on
         // every Eval.
         str.Append("private System.Data.SqlTypes.SqlGuid newid()\n");
         str.Append("{\n");
         str.Append("\treturn new System.Data.SqlTypes.SqlGuid(Guid.NewGuid());\n");
         str.Append("}\n");

         // Skips the two-character 0x prefix and parses two hex digits per byte. For example
         // "0x0A1B" gives iLen 2 and bytes {0x0A, 0x1B}, "0xABC" gives iLen 1 and keeps only 0xAB,
         // and "0x" gives an empty, null SqlBinary.
         str.Append("private System.Data.SqlTypes.SqlBinary BuildSqlBinary(string s)\n");
         str.Append("{\n");
         str.Append("\tSystem.Data.SqlTypes.SqlBinary sqlbin;\n");
         str.Append("\tint iLen = (s.Length - 2) / 2;\n");
         str.Append("\n");
         str.Append("\tif(iLen > 0) {\n");
         str.Append("\t\tbyte[] bytes = new byte[iLen];\n");
         str.Append("\n");
         str.Append("\t\tfor(int i = 0; i < iLen; i++) {\n");
         str.Append("\t\t\tbytes[i] = Byte.Parse(s.Substring(2 + (i * 2), 2), System.Globalization.NumberStyles.HexNumber);\n");
         str.Append("\t\t}\n");
         str.Append("\t\tsqlbin = new System.Data.SqlTypes.SqlBinary(bytes);\n");
         str.Append("\t}\n");
         str.Append("\telse {\n");
         str.Append("\t\tsqlbin = new System.Data.SqlTypes.SqlBinary();\n");
         str.Append("\t}\n");
         str.Append("\n");
         str.Append("\treturn sqlbin;\n");
         str.Append("}\n");

         // Walks the bytes from last to first, shifting left each time, so the first byte ends up
         // least significant. For example {0x01, 0x02} gives 0x0201, which is 513; more than four
         // bytes throws.
         str.Append("private int TranslateSqlBinaryToInt(System.Data.SqlTypes.SqlBinary bin)\n");
         str.Append("{\n");
         str.Append("\tint i = 0;\n");
         str.Append("\n");
         str.Append("\tif(bin.Length > 4) throw new Exception(\"SqlBinary too large for conversion to int\");\n");
         str.Append("\n");
         str.Append("\tfor (int index = 0; index < bin.Length; index++)\n");
         str.Append("\t{\n");
         str.Append("\t\tbyte b = bin[bin.Length - index - 1];\n");
         str.Append("\t\ti <<= 8;\n");
         str.Append("\t\ti |= b;\n");
         str.Append("\t}\n");
         str.Append("\n");
         str.Append("\treturn i;\n");
         str.Append("}\n");

         // All three getters throw ArgumentNullException when the callback reports null, which the
         // catch fallbacks rely on; the integer versions parse with Int32.Parse and Int64.Parse,
         // which throw FormatException on non-numeric text.
         str.Append("private string GetStringValue(string varName)\n");
         str.Append("{\n");
         str.Append("\tbool bIsNull = false;\n");
         str.Append("\tstring value = GetValueFromCallback(varName, ref bIsNull);\n");
         str.Append("\tif(bIsNull) throw new ArgumentNullException();\n");
         str.Append("\treturn value;\n");

         str.Append("}\n");

         str.Append("private int GetIntValue(string varName)\n");
         str.Append("{\n");
         str.Append("\tbool bIsNull = false;\n");
         str.Append("\tstring value = GetValueFromCallback(varName, ref bIsNull);\n");
         str.Append("\tif(bIsNull) throw new ArgumentNullException();\n");
         str.Append("\treturn Int32.Parse(value);\n");
         str.Append("}\n");

         str.Append("private Int64 GetInt64Value(string varName)\n");
         str.Append("{\n");
         str.Append("\tbool bIsNull = false;\n");
         str.Append("\tstring value = GetValueFromCallback(varName, ref bIsNull);\n");
         str.Append("\tif(bIsNull) throw new ArgumentNullException();\n");
         str.Append("\treturn Int64.Parse(value);\n");
         str.Append("}\n");

         // Goes through the cache, so a later typed read of the same column does not call back
         // again.
         str.Append("private bool IsNull(string varName)\n");
         str.Append("{\n");
         str.Append("\tbool bIsNull = false;\n");
         str.Append("\tstring value = GetValueFromCallback(varName, ref bIsNull);\n");
         str.Append("\treturn bIsNull;\n");
         str.Append("}\n");

         // Typed throwers let a NULL literal sit inside an expression of the matching type while
         // still raising ArgumentNullException.
         str.Append("private string ThrowNullReturnString()\n");
         str.Append("{\n");
         str.Append("\tthrow new ArgumentNullException();\n");
         str.Append("}\n");
         str.Append("private int ThrowNullReturnInt()\n");
         str.Append("{\n");
         str.Append("\tthrow new ArgumentNullException();\n");
         str.Append("}\n");

         str.Append("private bool IsNotNull(string varName)\n");
         str.Append("{\n");
         str.Append("\treturn !IsNull(varName);\n");
         str.Append("}\n");

         // The IEvalBase entry point that Build uses to hand over the callback.
         str.Append("public void SetValueCallback(EvalEngine.ValueCallbackDelegate d)\n");
         str.Append("{\n");
         str.Append("\tGetValueCB = d;\n");
         str.Append("}\n");

         // Returning null gives the generated instance an unlimited remoting lease.
         str.Append("public override object InitializeLifetimeService()\n");
         str.Append("{\n");
         str.Append("\treturn null;\n");
         str.Append("}\n");

         // Caches only the last column read. Consecutive reads of the same column within one Eval
         // call reach the callback once; reading another column replaces the entry. Eval clears
         // lastCallbackVariable, so every call starts with a fresh read.
         str.Append("private String GetValueFromCallback(String variableName, ref Boolean bIsNull)\n");
         str.Append("{\n");
         str.Append("\tif (lastCallbackVariable == null || lastCallbackVariable != variableName)\n");
         str.Append("\t{\n");
         str.Append("\t\tthis.lastCallbackVariable = variableName;\n");
         str.Append("\t\tthis.lastCallbackValue = GetValueCB(this.lastCallbackVariable, ref this.lastCallbackIsNull);\n");
         str.Append("\t}\n");
         str.Append("\tbIsNull = this.lastCallbackIsNull;\n");
         str.Append("\treturn this.lastCallbackValue;\n");
         str.Append("}\n");

         str.Append("private EvalEngine.ValueCallbackDelegate GetValueCB;\n");
         //we only cache the value of the last callback value, this should lead to better sorting performance
         str.Append("private String lastCallbackVariable;\n");
         str.Append("private String lastCallbackValue;\n");
         str.Append("private Boolean lastCallbackIsNull;\n");
      }

      /// <summary>
      /// Removes spaces, tabs, newlines and square brackets, so "[Unit Price]" becomes UnitPrice;
      /// all other characters are kept, so the rest of the name must be valid in a C# identifier,
      /// and two names that differ only in removed characters would give the same method name.
      /// </summary>
      protected String BuildGetMethodName(String variableName)
      {
         StringBuilder methodName = new StringBuilder(variableName);
         int len = methodName.Length;
         for (int i = 0; i < len; i++) {
            char c = methodName[i];
            if (c == ' ' || c == '\n' || c == '\t' || c == '[' || c == ']') {
               // After a removal the next character moves into slot i, so i and len step back to
               // examine it.
               methodName.Remove(i, 1);
               i--;
               len--;
            }
         }
         return methodName.ToString();
      }

      /// <summary>
      /// Finds matches in an upper-cased copy but copies text from the original, so untouched parts
      /// keep their case. Every occurrence is replaced, even inside longer words; for example with
      /// WHEN and " case ", "when 1 then" becomes " case  1 then".
      /// </summary>
      private void ReplaceInsensitive(StringBuilder sourceText, String search, String replace)
      {
         int searchIndex = 0;
         int copyStart = 0;
         int replLocation = 0;
         String localString = sourceText.ToString();
         String upperString = localString.ToUpper();
         String upperSearch = search.ToUpper();

         sourceText.Remove(0, sourceText.Length);
         while ((replLocation = upperString.IndexOf(upperSearch, searchIndex)) != -1) {
            sourceText.Append(localString, copyStart, replLocation - copyStart);
            sourceText.Append(replace);
            // Moves copyStart just past the replaced occurrence, that is replLocation plus the
            // search length.
            copyStart += replLocation - copyStart + search.Length;
            searchIndex = replLocation + search.Length;
         }
         if (copyStart < localString.Length) {
            sourceText.Append(localString, copyStart, localString.Length - copyStart);
         }
      }

      /// <summary>
      /// Returning null keeps the proxy in the other domain alive for as long as the builder uses
      /// it.
      /// </summary>
      public override Object InitializeLifetimeService()
      {
         return null;
      }
   }

   /// <summary>
   /// Every public method throws ObjectDisposedException after Dispose. When Init asks for
   /// isolation, the builder owns the separate application domain, whose unloading discards the
   /// compiler and its generated assembly.
   /// </summary>
   public class EvalBuilder : IDisposable
	{
		private EvalCompiler m_pEvalCompiler;
		/// <summary>
		/// Created at most once per builder and unloaded only in Dispose.
		/// </summary>
		private AppDomain myDomain;
		private Boolean disposed;

		public EvalBuilder()
		{
		}

		/// <summary>
		/// Must be called before any other method, since each forwards to m_pEvalCompiler. Calling
		/// it again replaces the compiler but reuses an existing domain.
		/// </summary>
		public void Init(String className, List<SVariable> varList, Boolean createAppDomain)
		{
			if (this.disposed) {
				throw new System.ObjectDisposedException("EvalBuilder");
			}

			if (createAppDomain) {
				CreateAppDomain();

				// The assembly is resolved by the name EvalEngine from the new domain's
				// ApplicationBase, and the result is a proxy to a compiler living in that domain.
				m_pEvalCompiler = (EvalCompiler)myDomain.CreateInstanceAndUnwrap(
					"EvalEngine", "EvalEngine.EvalCompiler");
			}
			else {
				m_pEvalCompiler = new EvalCompiler();
			}

			m_pEvalCompiler.Init(className, varList);

		}

		public void AddColumn(String colName, String expr)
		{
			if (this.disposed) {
				throw new System.ObjectDisposedException("EvalBuilder");
			}

			m_pEvalCompiler.AddColumn(colName, expr);
		}

		public void AddColumn(String colName, String expr, Boolean bAttemptCB)
		{
			if (this.disposed) {
				throw new System.ObjectDisposedException("EvalBuilder");
			}

			m_pEvalCompiler.AddColumn(colName, expr, bAttemptCB);
		}

		public Boolean Build(String currentDirectory)
		{
			if (this.disposed) {
				throw new System.ObjectDisposedException("EvalBuilder");
			}

			// currentDirectory is where EvalCompiler expects EvalEngine.dll when it compiles the
			// generated class.
			return (m_pEvalCompiler.Build(currentDirectory));
		}

		public void RegisterColValCB(ValueCallbackDelegate d)
		{
			if (this.disposed) {
				throw new System.ObjectDisposedException("EvalBuilder");
			}

			m_pEvalCompiler.RegisterColValCB(d);
		}

		public Object Eval(String colName)
		{
			if (this.disposed) {
				throw new System.ObjectDisposedException("EvalBuilder");
			}

			return m_pEvalCompiler.Eval(colName);
		}

		/// <summary>
		/// Uses the same ApplicationBase as the current domain so EvalEngine can be loaded there,
		/// adds MyComputer zone host evidence, and names the domain "A" plus a GUID without dashes
		/// so each name is unique.
		/// </summary>
		private void CreateAppDomain()
		{
			if (this.disposed) {
				throw new System.ObjectDisposedException("EvalBuilder");
			}

			if (myDomain == null) {
				AppDomainSetup domSetup = new AppDomainSetup();
				domSetup.ApplicationBase = String.Format("{0}", AppDomain.CurrentDomain.BaseDirectory);

				Evidence evidence = AppDomain.CurrentDomain.Evidence;
				Zone z = new Zone(SecurityZone.MyComputer);
				evidence.AddHost(z);

				myDomain = AppDomain.CreateDomain(String.Format(CultureInfo.InvariantCulture, "A{0}", Guid.NewGuid().ToString("N")), evidence, domSetup);
			}
		}

		/// <summary>
		/// Unloading the domain drops the compiler and the generated assembly. The compiler
		/// reference is cleared and disposed set on every call, and a second call skips the unload
		/// because disposed is already true.
		/// </summary>
		private void Dispose(Boolean disposing)
		{
			if (!this.disposed) {
				if (disposing) {
					if (myDomain != null) {
						AppDomain.Unload(myDomain);

						myDomain = null;
					}
				}
			}
			m_pEvalCompiler = null;
			this.disposed = true;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

	}
}
