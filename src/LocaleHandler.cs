/*
 * Fetches display text from the INI file held in locale and returns a readable error message
 * instead of an empty result when the entry is missing or blank. The second overload also replaces
 * every %a in the found text with arg.
 */
using System;
using GTA;
using GTA.Native;
using GTA.Math;
using System.Windows.Forms;

public class LocaleHandler : Script
{
    /// <summary>
    /// Must be assigned before either getLang overload is called, because neither one checks it for
    /// null.
    /// </summary>
    public IniHandler.IniFile locale;

    public string getLang(string section, string key)
    {
        string result = locale.Read(section, key);

        if (!string.IsNullOrEmpty(result))
        {
           return result;
        }

        return "Locale error: Could not find '"+ section +"' => '"+ key +"'";
    }

    public string getLang(string section, string key, string arg)
    {
        string result = locale.Read(section, key);

        if (!string.IsNullOrEmpty(result))
        {
            return result.Replace("%a",arg);
        }

        return "Locale error: Could not find '" + section + "' => '" + key + "'";
    }
}
