/*
 * Splits a "name<=>value" string into a MySQL parameter name and value, and tags it with a type
 * code that Value reads: code 1 returns the current time formatted with Turkish culture, and other
 * codes return the stored text.
 */
using System;
using System.Globalization;

//Создание параметров для MY_SQL.
//Оболочка для преобразования строки FTP_WEB_КОМПОНЕНТА
//в значение параметра MY_SQL.
//TMySqlPrmItemN.TMySqlPrmItem.Prm - имя параметра MY_SQL.
//TMySqlPrmItemN.TMySqlPrmItem.Value - значения параметра MY_SQL.

namespace TMySqlPrmItemN
{
    class TMySqlPrmItem
    {
        private string fPrm;
        private string fValue;
        private byte fPrmType;

        public string Prm
        {
            get
            {
                return fPrm;
            }
        }

        public byte PrmType
        {
            get
            {
                return fPrmType;
            }
        }

        public string Value
        {
            get
            {
                switch (fPrmType)
                {
                    case 0:
                        return fValue;
                    case 1:
                        return DateTime.Now.ToString(new CultureInfo("tr-TR"));
                    default:
                        return fValue;
                }
            }
        }

        public TMySqlPrmItem(string _initValue)
        {
            // Input must contain "<=>"; without it pos is -1 and Substring throws
            // ArgumentOutOfRangeException.
            int pos = _initValue.IndexOf("<=>");

            fPrm = _initValue.Substring(0, pos);
            // Example: "?Id<=>42" gives pos 3, Prm "?Id" and a value taken from index 6, which is
            // "42".
            fValue = _initValue.Substring(pos + 3, _initValue.Length - (pos + 3));

            // The name ?Command takes precedence over value markers and gets code 4; exact,
            // case-sensitive matches of *datetime* and *remoteip* give 1 and 2.
            if (fPrm == "?Command")
                fPrmType = 4;
            else
                if (fValue == "*datetime*")
                    fPrmType = 1;
                else
                    if (fValue == "*remoteip*")
                        fPrmType = 2;
                    else
                        fPrmType = 0;
        }
    }
}
