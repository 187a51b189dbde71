using System;
using System.Globalization;

namespace CYNORIA
{
    // Defines a float value in a way to make it easy to instead of a float, have it be
    // able to be pulled from the Player, Player Profile, Object, etc.. (look at what
    // IFWSystemVariables holds)
    public class FWVarType
    {
        public const String TAG_RANDOM = "RND";
        public const String TAG_VARIABLE = "{";
        public const String TAG_VECTOR = "V(";

        /// <summary>
        /// Must be set before a string containing "{" is parsed, since Set(string) calls it without
        /// a null check.
        /// </summary>
        public static IFWSystemVariables m_SysVar = null;

        protected float m_fMin = 0.0f;
        protected float m_fMax = 0.0f;
        protected float m_fValue = 0.0f;
        protected int m_iValue = 0;
        protected byte m_byValue = 0;
        protected String m_sOrigEquation;

        public enum VARTYPE { INVALID, CONSTANT, STRING, RANDOM, ALGEBRA }
        protected VARTYPE m_VarType = VARTYPE.INVALID;

        public String m_String = "0";

        public float  GetFloat { get { return m_fValue; } }
        public int    GetInt   { get { return m_iValue; } }
        public byte   GetByte  { get { return m_byValue; } }

        /// <summary>
        /// Relies on INVALID being the first enum value.
        /// </summary>
        public bool    IsValid { get { return m_VarType > VARTYPE.INVALID; } }
        public bool    IsNumber { get { return IsValid && (m_VarType != VARTYPE.STRING); } }

        public FWVarType( )
        {
        }
        public FWVarType( float value )
        {
            m_VarType = VARTYPE.CONSTANT;
            Set( value );
        }
        public FWVarType( int value )
        {
            m_VarType = VARTYPE.CONSTANT;
            Set( value );
        }
        public FWVarType( byte value )
        {
            m_VarType = VARTYPE.CONSTANT;
            Set( value );
        }
        public FWVarType( string value )
        {
            Set( value );
        }


        /// <summary>
        /// Adds one when the fraction is at least 0.5: 2.5 gives 3 and 2.4 gives 2. Negative values
        /// are truncated, so -2.7 gives -2. The byte cast keeps the low eight bits, so 300 gives
        /// 44.
        /// </summary>
        public void Set( float value )
        {
            m_fValue = value;
            m_iValue = (int)m_fValue;

            if ((m_fValue - m_iValue) >= 0.5f)
                m_iValue += 1;

            m_byValue = (byte)m_iValue;
            m_String = m_fValue.ToString(CultureInfo.InvariantCulture);
        }

        public void Set( int value )
        {
            m_iValue = value;
            m_byValue = (byte)m_iValue;
            m_fValue = m_iValue;

            m_String = m_iValue.ToString();
        }

        public void Set( byte value )
        {
            m_byValue = value;
            m_iValue = m_byValue;
            m_fValue = m_iValue;

            m_String = m_iValue.ToString();
        }

        /// <summary>
        /// Order matters: "RND(-1,2)" contains "-" and would be treated as algebra if RND were not
        /// tested first. Likewise, a negative literal such as "-5" takes the algebra path, not the
        /// number path.
        /// </summary>
        public void Set(String value)
        {
            m_sOrigEquation = value;
            
            if (value.StartsWith(FWVarType.TAG_RANDOM))
            {
                m_VarType = VARTYPE.RANDOM;
                
                // "RND(1,5)" splits into "RND", "1", "5" and an empty tail, so index 1 is min and
                // index 2 is max. Each bound is parsed again, so it may itself be a variable or an
                // expression, evaluated once here.
                String[] sTemp = value.Split(new char[] { '(', ',', ')' });

                FWVarType MinVal = new FWVarType(sTemp[1]);
                FWVarType MaxVal = new FWVarType(sTemp[2]);

                m_fMin = MinVal.GetFloat;
                m_fMax = MaxVal.GetFloat;

                // just to be safe
                if ( m_fMin > m_fMax )
                {
                    float fTemp = m_fMin;
                    m_fMin = m_fMax;
                    m_fMax = fTemp;
                }
            }
            else if (( value.Contains("-") ) || // check for subtraction
                ( value.Contains("+") ) || // check for addition
                ( value.Contains("/") ) || // check for division
                ( value.Contains("*") ) // check for multiplication
                )
            {
                // The type is set first because Set(float) leaves m_VarType unchanged.
                m_VarType = VARTYPE.ALGEBRA;
                Set((float)FWHelper.AlgebraValue(value));
            }
            else if ( value.Contains(FWVarType.TAG_VARIABLE) &&
                m_SysVar.IsVar(value) )
            {
                // Get the variables value and set it equal to ours because these
                // are supposed to be variables and not constant
                Set( m_SysVar.GetVar( value ).GetFloat );
                m_VarType = VARTYPE.CONSTANT;  // a number, taken from the variable as it is now
            }
            else
            {

                // Any conversion failure, not only a format error, makes the value a STRING.
                try
                {
                    // try to convert this to a number
                    // if it fails it will go into the catch
                    Set( (float)Convert.ToDouble(value, CultureInfo.InvariantCulture) );
                
                    m_VarType = VARTYPE.CONSTANT;
                }
                catch
                {
                    // If it is not a float value then it
                    // must be a string type
                    m_VarType = VARTYPE.STRING;
                    
                    // Just to make sure none of these values get used
                    m_iValue = 0;
                    m_fValue = 0.0f;

                    // save the string
                    m_String = value;
                }
            }
        }

        /// <summary>
        /// For dividing your Float start, end, and min and max.
        /// </summary>
        /// <param name="f"></param>
        public void Divide( float f )
        {
            // Float division, so dividing by 0 gives infinity or NaN rather than throwing. Set
            // recomputes the int and byte forms.
            m_fMax = m_fMax / f;
            m_fMin = m_fMin / f;
            Set(this.GetFloat / f);
        }

        /// <summary>
        /// Returns a random value between min and the current value.
        /// </summary>
        /// <param name="min"></param>
        /// <returns></returns>
        public float GetRandomMin( float min )
        {
            return FWHelper.FloatRandom(min, m_fValue);
        }

        /// <summary>
        /// Returns a random value between the current value and max.
        /// </summary>
        /// <param name="max"></param>
        /// <returns></returns>
        public float GetRandomMax( float max )
        {
            return FWHelper.FloatRandom(m_fValue, max);
        }

        /// <summary>
        /// Used only when this type is set to variables, must be called before
        /// the current values are used.
        /// </summary>
        public void ReCalculate()
        {
            // CONSTANT and STRING values stay as they are. A CONSTANT taken from a variable is a
            // snapshot and is not re-read.
            switch (m_VarType)
            {
                case VARTYPE.RANDOM:
                    Set( FWHelper.FloatRandom( m_fMin, m_fMax ) );
                    break;
                case VARTYPE.ALGEBRA:
                    Set((float)FWHelper.AlgebraValue(m_sOrigEquation));
                    break;
            }
        }
    }
}
