using System;
using Microsoft.Win32;

namespace ObdeTro
{
    internal class CogRegManager
    {
        private string _KeyToFind { get; set; }
        private string _RegHiveToSearch { get; set; }

        public CogRegManager(string keytofind, string reghivetosearch)
        {
            this._KeyToFind = keytofind;
            this._RegHiveToSearch = reghivetosearch;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public CogRegManager()
        {

        }

        /// <summary>
        /// Finds a specific key in the registry
        /// </summary>
        /// <returns></returns>
        public bool FindRegKey()
        {
            RegistryKey rk = null;
       
            switch (this._RegHiveToSearch)
            {
                case "HKLM":
                    rk = Registry.LocalMachine.OpenSubKey(_KeyToFind);
                    if (rk != null)
                    {
                        rk.Close();
                        return true;
                    }
                    break;
            }

            return false;
        }

        public string GetRegValue(string keytofind, string reghivetosearch, string valuetofind)
        {
            RegistryKey rk = null;
            switch (reghivetosearch)
            {
                case "HKLM":
                    rk = Registry.LocalMachine.OpenSubKey(keytofind);
                    if (rk != null)
                    {
                        Object o = rk.GetValue(valuetofind);
                        if (o != null)
                        {
                            string ret = o.ToString();
                            rk.Close();

                            return ret;
                        }
                    }
                    break;
            }

            return string.Empty;
        }
    }
}
