using System;
using System.Collections.Generic;
using CYNORIA.FWInput;
using Microsoft.Xna.Framework;

namespace CYNORIA
{
    // This class stores all system variables.
    // It creates references in FWHelper and FWVarType for ease of use.
    public class FWSystemVariables : Microsoft.Xna.Framework.GameComponent, IFWSystemVariables
    {
        #region Privates
        protected SortedList<string, FWVarType> m_slVar;

        protected IFWInput m_Input;
        #endregion

        #region Constructor
        public FWSystemVariables(Game game)
            : base(game)
        {
            // Initialize the variables.
            m_slVar = new SortedList<string, FWVarType>();

            // NULL VARIABLE
            m_slVar.Add("null", new FWVarType());

            // The input service must be registered before this runs, or m_Input stays null and
            // Update throws.
            m_Input = (IFWInput)game.Services.GetService(typeof(IFWInput));

            m_slVar.Add(MOUSEX, new FWVarType(0));
            m_slVar.Add(MOUSEY, new FWVarType(0));

            game.Services.AddService(typeof(IFWSystemVariables), this);
            // Reading the service back gives FWHelper and FWVarType this same instance; AddService
            // throws if one is already registered.
            FWHelper.m_SystemVariables = (CYNORIA.IFWSystemVariables)game.Services.GetService(typeof(CYNORIA.IFWSystemVariables));
            FWVarType.m_SysVar = FWHelper.m_SystemVariables;

            Game.Components.Add(this);

            // Components with a lower UpdateOrder update first in each frame.
            UpdateOrder = 2;
        }
        #endregion

        #region Static Variables
        public const string MOUSEX = "{mouseX}";
        public const string MOUSEY = "{mouseY}";
        #endregion

        #region Functions
        public override void Update(Microsoft.Xna.Framework.GameTime gameTime)
        {
            m_slVar[MOUSEX].Set(m_Input.MouseX);
            m_slVar[MOUSEY].Set(m_Input.MouseY);

            base.Update(gameTime);
        }

        // Replaces variables in a string with their value.
        // So a user inputs "x-40" this function replaces "x" with "10" for example.
        public string ReplaceVariables(string s)
        {
            string sTemp = s;
            // Replace variables in strings.
            for (int i = 0; i < m_slVar.Count; i++)
            {
                // Keys are replaced as plain substrings in sorted key order, so the literal text
                // "null" is replaced too; an empty key would make Replace throw.
                sTemp = sTemp.Replace(m_slVar.Keys[i], m_slVar.Values[i].m_String);
            }

            return sTemp;
        }

        public bool IsVar(string variable)
        {
            return m_slVar.ContainsKey(variable);
        }

        // Gets a variable for this.
        public FWVarType GetVar(string variable)
        {
            if (m_slVar.ContainsKey(variable))
            {
                return m_slVar[variable];
            }

            // Unknown names return the shared "null" entry, never null.
            return m_slVar["null"];
        }

        // Sets a variable.
        public void SetVar(string variable, float var)
        {
            if (m_slVar.ContainsKey(variable))
            {
                m_slVar[variable].Set(var);
            }
            else
            {
                // Unknown names create a new variable instead of failing.
                m_slVar.Add(variable, new FWVarType(var));
            }
        }
        #endregion
    }
}
