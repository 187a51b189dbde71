/*
 * Static helpers for turning XML attributes and short strings into numbers, colors, rectangles,
 * points and vectors, and for random values. AlgebraValue expands every RND(min,max) call into a
 * random number, has m_SystemVariables substitute variable names, and passes the text to the
 * private evaluator. That evaluator folds parentheses recursively, then applies * and / left to
 * right before + and -. m_SystemVariables has to be assigned before AlgebraValue or RectFromXml is
 * called, since it is used without a null check. One Random, made in the static constructor, feeds
 * every random helper except the overload that takes its own generator.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Security.Cryptography;

namespace CYNORIA
{
    public static class FWHelper
    {
        public const string TAG_RANDOM = "RND";
        private static Random m_Random;
        /// <summary>
        /// Assigned by the FWSystemVariables constructor from the game's service container.
        /// </summary>
        public static IFWSystemVariables m_SystemVariables;
        private static TripleDESCryptoServiceProvider tdesProvider;
        private static UTF8Encoding utf8encoder;
        static FWHelper()
        {
            tdesProvider = new TripleDESCryptoServiceProvider();
            utf8encoder = new UTF8Encoding();
            m_Random = new Random();
        }
        #region EvaluatingAlgebra

        /// <summary>
        /// Evaluates text made only of numbers, + - * / and parentheses. The innermost group (last
        /// '(' up to the next ')') is evaluated recursively, and every identical copy of that group
        /// is replaced by its result, so "(1+2)*(1+2)" collapses both groups in one pass to "3*3".
        /// </summary>
        private static double _AlgebraValue(string s)
        {
            s = s.Trim();
            s = s.Replace(" ", "");

            // (1*2) + (3/4)
            // 1*2 + 3/4
            while (s.Contains("("))
            {
                int index = s.LastIndexOf('(') + 1;
                int last = s.IndexOf(')', index);
                string newString = s.Substring(index, last - index);
                double result = _AlgebraValue(newString);
                // The result is written in invariant culture with up to 15 decimals so the
                // tokenizer below reads it back; a negative result turns "2*(1-4)" into "2*-3",
                // which the sign rule below still parses as 2 times -3.
                s = s.Replace("(" + newString + ")", result.ToString("0.###############", CultureInfo.InvariantCulture));
            }

            string number = "";
            // skip is true while a number is expected; an operator seen then is kept as the sign
            // of the next number, so "-3+4" becomes [-3,+,4].
            bool skip = true;
            List<string> arrayString = new List<string>();
            // 1*2 + 3/4
            // [1,*,2,+,3,/,4]
            for (int x = 0; x < s.Length; x++)
            {
                if (s[x] == '+' || s[x] == '-' || s[x] == '*' || s[x] == '/')
                {
                    // Operator
                    if (skip)
                    {
                        // Was required number. Negative value.
                        number += s[x];
                    }
                    else
                    {
                        skip = true;
                        if (number.Length > 0)
                            arrayString.Add(number);
                        arrayString.Add(s[x].ToString());
                        number = "";
                    }
                }
                else if (s[x] == '.' || s[x] == '0' || s[x] == '1' || s[x] == '2' || s[x] == '3' || s[x] == '4' || s[x] == '5' || s[x] == '6' || s[x] == '7' || s[x] == '8' || s[x] == '9')
                {
                    // Number
                    skip = false;
                    number += s[x];
                }
                else
                {
                    // Any other character ends the current number and is dropped, and skip becomes
                    // false, so "3x-2" becomes [3,-,2].
                    skip = false;
                    // Try again
                    if (number.Length > 0)
                        arrayString.Add(number);
                    number = "";
                }
            }

            // An input with no digits leaves the list empty, and reading the first token at the
            // end then throws ArgumentOutOfRangeException.
            if (number.Length > 0)
                arrayString.Add(number);

            // [1,*,2,+,3,/,4]
            // division and multiplication first.
            for (int x = 1; x < arrayString.Count - 1; x++)
            {
                // First pass folds each * or / into the value on its left, and x-- re-checks the
                // same index, so [8,/,2,*,3] becomes [4,*,3] and then [12], keeping left-to-right
                // order.
                if (arrayString[x] == "/")
                {
                    double num = Convert.ToDouble(arrayString[x - 1], CultureInfo.InvariantCulture) / Convert.ToDouble(arrayString[x + 1], CultureInfo.InvariantCulture);
                    arrayString[x - 1] = num.ToString(CultureInfo.InvariantCulture);
                    arrayString.RemoveRange(x, 2);
                    x--;
                }
                else if (arrayString[x] == "*")
                {
                    double num = Convert.ToDouble(arrayString[x - 1], CultureInfo.InvariantCulture) * Convert.ToDouble(arrayString[x + 1], CultureInfo.InvariantCulture);
                    arrayString[x - 1] = num.ToString(CultureInfo.InvariantCulture);
                    arrayString.RemoveRange(x, 2);
                    x--;
                }
            }

            // [1,*,2,+,3,/,4]
            // addition and subtraction
            for (int x = 1; x < arrayString.Count - 1; x++)
            {
                // Second pass does the same for + and -, so 10-2-3 gives [8,-,3] and then 5 rather
                // than 10-(2-3).
                if (arrayString[x] == "+")
                {
                    double num = Convert.ToDouble(arrayString[x - 1], CultureInfo.InvariantCulture) + Convert.ToDouble(arrayString[x + 1], CultureInfo.InvariantCulture);
                    arrayString[x - 1] = num.ToString(CultureInfo.InvariantCulture);
                    arrayString.RemoveRange(x, 2);
                    x--;
                }
                else if (arrayString[x] == "-")
                {
                    double num = Convert.ToDouble(arrayString[x - 1], CultureInfo.InvariantCulture) - Convert.ToDouble(arrayString[x + 1], CultureInfo.InvariantCulture);
                    arrayString[x - 1] = num.ToString(CultureInfo.InvariantCulture);
                    arrayString.RemoveRange(x, 2);
                    x--;
                }
            }

            // [1,*,2,+,3,/,4]
            return System.Convert.ToDouble(arrayString[0], CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Public entry point: RND calls are expanded first, variables are substituted next, and
        /// the result is evaluated; "RND(10,20)+5" might become "13.7+5" and return 18.7.
        /// </summary>
        public static double AlgebraValue(string s)
        {
            string sTemp = s;

            while (sTemp.Contains("RND("))
            {
                int pos = sTemp.IndexOf("RND(");
                // end is the length of the call text through its closing ')': in "aRND(1,2)b", pos
                // is 1 and ')' is at 8, so end is 8 and the substring is "RND(1,2)".
                int end = sTemp.IndexOf(")", pos) - (pos - 1);
                string stemp2 = sTemp.Substring(pos, end);
                sTemp = sTemp.Substring(0, pos) + HandleRandomString(stemp2) + sTemp.Substring(pos + end);
            }

            // Substitution runs only after RND expansion, so RND arguments must already be plain
            // numbers for HandleRandomFloat to parse them.
            return _AlgebraValue(m_SystemVariables.ReplaceVariables(sTemp));
        }
        #endregion

        #region XmlLoading
        /// <summary>
        /// Channels default to 0 and alpha to 255 (opaque); attribute values must be whole numbers
        /// from 0 to 255, or Convert.ToByte throws.
        /// </summary>
        public static Color ColorFromXml(XmlElement e)
        {
            byte red = 0;
            byte green = 0;
            byte blue = 0;
            byte alpha = 0xFF;

            if (e.HasAttribute("red"))
            {
                red = System.Convert.ToByte(e.GetAttribute("red"));
            }
            if (e.HasAttribute("green"))
            {
                green = System.Convert.ToByte(e.GetAttribute("green"));
            }
            if (e.HasAttribute("blue"))
            {
                blue = System.Convert.ToByte(e.GetAttribute("blue"));
            }
            if (e.HasAttribute("alpha"))
            {
                alpha = System.Convert.ToByte(e.GetAttribute("alpha"));
            }

            return new Color(red, green, blue, alpha);
        }
        /// <summary>
        /// Any channel above 1 is taken as a 0–255 value and divided by 255, so red="128" gives
        /// about 0.502. red="0.5" stays 0.5, and red="1" means full intensity, not 1/255.
        /// </summary>
        public static Vector4 VectorColorFromXml(XmlElement e)
        {
            float red = 0;
            float green = 0;
            float blue = 0;
            float alpha = 1;

            if (e.HasAttribute("red"))
            {
                red = (float)System.Convert.ToDouble(e.GetAttribute("red"), CultureInfo.InvariantCulture);
                if (red > 1.0f)
                {
                    red = red / 255.0f;
                }
            }
            if (e.HasAttribute("green"))
            {
                green = (float)System.Convert.ToDouble(e.GetAttribute("green"), CultureInfo.InvariantCulture);
                if (green > 1.0f)
                {
                    green = green / 255.0f;
                }
            }
            if (e.HasAttribute("blue"))
            {
                blue = (float)System.Convert.ToDouble(e.GetAttribute("blue"), CultureInfo.InvariantCulture);
                if (blue > 1.0f)
                {
                    blue = blue / 255.0f;
                }
            }
            if (e.HasAttribute("alpha"))
            {
                alpha = (float)System.Convert.ToDouble(e.GetAttribute("alpha"), CultureInfo.InvariantCulture);
                if (alpha > 1.0f)
                {
                    alpha = alpha / 255.0f;
                }
            }

            return new Vector4(red, green, blue, alpha);
        }
        /// <summary>
        /// x and y default to 0, while width and height are required. Each value goes through
        /// AlgebraValue, so attributes may hold expressions and variables, and Convert.ToInt32
        /// rounds halves to even, so 2.5 gives 2.
        /// </summary>
        public static Rectangle RectFromXml(XmlElement e)
        {
            int x = 0;
            int y = 0;
            int w = 0;
            int h = 0;

            if (e.HasAttribute("x"))
            {
                x = System.Convert.ToInt32(AlgebraValue(e.GetAttribute("x")));
            }
            if (e.HasAttribute("y"))
            {
                y = System.Convert.ToInt32(AlgebraValue(e.GetAttribute("y")));
            }
            if (e.HasAttribute("width"))
            {
                w = System.Convert.ToInt32(AlgebraValue(e.GetAttribute("width")));
            }
            else
            {
                throw new Exception("Missing \"width\" attribute from rectangle.");
            }
            if (e.HasAttribute("height"))
            {
                h = System.Convert.ToInt32(AlgebraValue(e.GetAttribute("height")));
            }
            else
            {
                throw new Exception("Missing \"height\" attribute from rectangle.");
            }

            return new Rectangle(x, y, w, h);
        }
        /// <summary>
        /// Unlike RectFromXml, values are parsed as plain integers, so an expression or "1.5"
        /// throws FormatException.
        /// </summary>
        public static Point PointFromXml(XmlElement e)
        {
            int x = 0;
            int y = 0;

            if (e.HasAttribute("x"))
            {
                x = System.Convert.ToInt32(e.GetAttribute("x"));
            }
            if (e.HasAttribute("y"))
            {
                y = System.Convert.ToInt32(e.GetAttribute("y"));
            }

            return new Point(x, y);
        }
        public static Vector2 Vector2FromXml(XmlElement e)
        {
            float x = 0;
            float y = 0;

            if (e.HasAttribute("x"))
            {
                x = (float)System.Convert.ToDouble(e.GetAttribute("x"), CultureInfo.InvariantCulture);
            }
            if (e.HasAttribute("y"))
            {
                y = (float)System.Convert.ToDouble(e.GetAttribute("y"), CultureInfo.InvariantCulture);
            }

            return new Vector2(x, y);
        }
        /// <summary>
        /// For "(3, 4.5)", x is the text between '(' and the first ',' and y the text up to the
        /// last ')'; spaces are removed before each part goes to FWVarType.
        /// </summary>
        public static Vector2 Vector2FromString(string s)
        {
            int i1 = s.IndexOf('(');
            int i2 = s.IndexOf(',');
            int i3 = s.LastIndexOf(')');
            string sx = s.Substring(i1 + 1, i2 - i1 - 1);
            string sy = s.Substring(i2 + 1, i3 - i2 - 1);

            sx = sx.Replace(" ", "");
            sy = sy.Replace(" ", "");

            FWVarType v1 = new FWVarType(sx);
            FWVarType v2 = new FWVarType(sy);
            return new Vector2(v1.GetFloat, v2.GetFloat);
        }

        /// <summary>
        /// Returns the 1-based iParameter-th comma-separated piece of a call such as "f(a,b,c)",
        /// cutting the '(' off the first piece and the ')' off the last. Parameter 1 is "a", 3 is
        /// "c" and 4 returns "0"; iParameter 0 or below indexes before the array and throws.
        /// </summary>
        public static string ParameterFromString(int iParameter, string s)
        {
            string[] a = s.Split(',');

            if (iParameter - 1 >= a.Length)
                return "0";

            string sPOS = a[iParameter - 1];

            if (iParameter - 1 == 0)
                sPOS = sPOS.Substring(sPOS.IndexOf('(') + 1);
            if (iParameter - 1 == a.GetUpperBound(0))
                sPOS = sPOS.Substring(0, sPOS.LastIndexOf(')'));

            return sPOS;
        }
        #endregion

        #region Randomness

        public static string HandleRandomString(string s)
        {
            return HandleRandomFloat(s).ToString(CultureInfo.InvariantCulture);
        }

        public static float HandleRandomFloat(string s)
        {
            // Splitting "RND(2,5)" on '(' ',' ')' yields [RND, 2, 5, empty], so indexes 1 and 2
            // hold the bounds.
            string[] parameters = s.Split('(', ',', ')');

            float min = (float)System.Convert.ToDouble(parameters[1], CultureInfo.InvariantCulture);
            float max = (float)System.Convert.ToDouble(parameters[2], CultureInfo.InvariantCulture);

            // Reversed bounds are swapped, so RND(5,2) draws from the same range as RND(2,5).
            if (min > max)
            {
                // Swap numbers round
                float tTemp = min;
                min = max;
                max = tTemp;
            }

            return FloatRandom(min, max);
        }

        /// <summary>
        /// NextDouble is below 1, so the value runs from min up toward max; min equal to max always
        /// returns min.
        /// </summary>
        public static float FloatRandom(float min, float max)
        {
            return min + ((float)m_Random.NextDouble() * (max - min));
        }
        /// <summary>
        /// Same formula with a caller-supplied generator, so a seeded Random gives a repeatable
        /// sequence.
        /// </summary>
        public static float FloatRandom(ref Random r, float min, float max)
        {
            return min + ((float)r.NextDouble() * (max - min));
        }
        /// <summary>
        /// max is exclusive in both branches; a min of 0 uses Next(max), which covers the same
        /// range as Next(0, max).
        /// </summary>
        public static int IntRandom(int min, int max)
        {
            if (min == 0)
            {
                return m_Random.Next(max);
            }

            return m_Random.Next(min, max);
        }
        #endregion
    }
}
