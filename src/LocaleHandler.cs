using System;
using GTA;
using GTA.Native;
using GTA.Math;
using System.Windows.Forms;
using Keys = GTA.Control;

public class LocaleHandler : Script
{
    public IniHandler.IniFile locale;

    public string getLang(string section, string str)
    {
        string result = locale.Read(section, str);

        if (!string.IsNullOrEmpty(result))
        {
           return result;
        }

        return "Locale error: Could not find '"+ section +"' => '"+ str +"'";
    }

    public string getLang(string section, string str, string arg)
    {
        string result = locale.Read(section, str);

        if (!string.IsNullOrEmpty(result))
        {
            return result.Replace("%a",arg);
        }

        return "Locale error: Could not find '" + section + "' => '" + str + "'";
    }
}
