/*
 * Models one application variable of a deployment script. It records whether the name falls
 * outside a fixed list of standard names, checks the values of some standard names against
 * per-field rules, and renders itself as a PowerShell assignment line. Validate first drops any
 * error already stored for the given property, then reports only the errors of the branch that
 * matches Name, using members inherited from PSADTVariable. ToString picks quoting and a type cast
 * from DataType and puts Prefix in front of the line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace PSADTPackageWizard.Model
{
    public class PSADTAppVariable : PSADTVariable
    {

        /// <summary>
        /// Shared, mutable list that every constructor checks to set IsCustom. The lookup is
        /// case-sensitive, so "AppName" counts as custom while "appName" does not.
        /// </summary>
        public static List<string> StandardApplicationVariables = new List<string>{"appVendor",
		                                "appName",
		                                "appVersion",
		                                "appArch",
		                                "appLang", 
		                                "appRevision",
		                                "appScriptVersion",
		                                "appScriptDate",
		                                "appScriptAuthor",
                                        "appTargetOS",
                                        "packageName",
                                        "packageType"                              
		                                };


        /// <summary>
        /// Is this variable a custom variable
        /// </summary>
        public bool IsCustom { get; set; }

        public string Prefix { get; set; }

        /// <summary>
        /// Branches on Name. appArch, appRevision, appScriptVersion, appScriptDate and any name not
        /// tested here add no error, so after the removal at the top they have no entry for
        /// propertyName.
        /// </summary>
        public override void Validate(string propertyName)
        {
            if (ValidationErrors.ContainsKey(propertyName)) ValidationErrors.Remove(propertyName);
            if (this.Name == "appVendor")
            {
                // Only this branch trims before the empty test. A vendor of three spaces is
                // reported as missing, while the other fields treat spaces as content.
                if (string.IsNullOrEmpty(this.Value.Trim())) NotifyPropertyError(propertyName, "Please specify a value for this field !");
                else
                    if (!Regex.IsMatch(this.Value, @"^[a-zA-Z\d \-\(\)]*$"))
                {
                    // The pattern admits ASCII letters, digits, space, hyphen and parentheses and
                    // nothing else: "Acme (EU)" passes and "Acme & Co" is rejected.
                    NotifyPropertyError(propertyName, "A vendor name is only allowed to contain following characters: a-z, A-Z, 0-9, -  and space !");
                }
            }
            else
            if (this.Name == "appName")
            {
                if (string.IsNullOrEmpty(this.Value)) NotifyPropertyError(propertyName, "Please specify a value for this field !");
                else
                    if (!Regex.IsMatch(this.Value, @"^[a-zA-Z\d \-\(\)]*$"))
                {
                    NotifyPropertyError(propertyName, "A app name is only allowed to contain following characters: a-z, A-Z, 0-9, -  and space !");
                }
            }
            else
            if (this.Name == "appVersion")
            {
                if (string.IsNullOrEmpty(this.Value)) NotifyPropertyError(propertyName, "Please specify a value for this field !");
                else
                    if (!Regex.IsMatch(this.Value, @"^[a-zA-Z\d_ \.]*$"))
                {
                    // Versions may hold letters, digits, underscore, space and dots, so "11.0.23
                    // SP1" passes and "1.2-3" fails on the hyphen.
                    NotifyPropertyError(propertyName, "A app version is only allowed to contain following characters: a-z, A-Z, 0-9, . and space !");
                }
            }
            else
            if (this.Name == "appArch")
            {
            }
            else
            if (this.Name == "appLang")
            {
                if (string.IsNullOrEmpty(this.Value)) NotifyPropertyError(propertyName, "Please specify a value for this field !");
                // This runs even after the empty check, so an empty value raises both messages.
                // Otherwise any two-character value ("en", even "12") or "any" in any case passes,
                // and "eng" fails.
                if ((this.Value.Length != 2) && (this.Value.ToLower() != "any"))
                    NotifyPropertyError(propertyName, "It have to be the two letter version of the language !");
            }
            else
            if (this.Name == "appRevision")
            {
            }
            else
            if (this.Name == "appScriptVersion")
            {
            }
            else
            if (this.Name == "appScriptDate")
            {
            }
            else
            if (this.Name == "appScriptAuthor")
            {
                // Author is only checked for presence, with no character restriction.
                if (string.IsNullOrEmpty(this.Value)) NotifyPropertyError(propertyName, "Please specify a value for this field !");
            }
        }

        /// <summary>
        /// Starts Value and Prefix as empty strings, so ToString and the Trim in Validate have
        /// non-null text to work on.
        /// </summary>
        public PSADTAppVariable(string name)
            : base(name)
        {
            this.Name = name;
            this.Value = "";
            this.Prefix = "";
            this.IsCustom = !StandardApplicationVariables.Contains(name);
        }

        public PSADTAppVariable(string name, string value)
            : base(name, value)
        {
            this.IsCustom = !StandardApplicationVariables.Contains(name);
            this.Prefix = "";
        }

        public PSADTAppVariable(string name, string value, string prefix)
            : base(name, value)
        {
            this.IsCustom = !StandardApplicationVariables.Contains(name);
            this.Prefix = prefix;
        }

        /// <summary>
        /// Builds the assignment from DataType, compared case-insensitively. Empty or
        /// whitespace-only gives no cast and no quotes, "string" wraps the value in double quotes,
        /// "char" in single quotes, and every other type is cast but left unquoted. Example: Prefix
        /// tab, DataType "String", Name "appName", Value "Foo" yields a tab followed by
        /// [string]$appName = "Foo".
        /// </summary>
        public override string ToString()
        {
            if (this.DataType.ToLower().Trim() == string.Empty)
            {
                return string.Format(this.Prefix+"${0} = {1}", this.Name, this.Value);
            }
            else
            {
                if (this.DataType.ToLower() == "string")
                {
                    return string.Format(this.Prefix+"[{0}]${1} = \"{2}\"", this.DataType.ToLower(), this.Name, this.Value);
                }
                else
                {
                    if (this.DataType.ToLower() == "char")
                    {
                        return string.Format(this.Prefix + "[{0}]${1} = '{2}'", this.DataType.ToLower(), this.Name, this.Value);
                    }
                    else
                    {

                        // Booleans and switches keep the value unquoted, e.g. [switch]$force =
                        // $true, the same shape as the fallback below.
                        if (this.DataType.ToLower().StartsWith("bool") || (this.DataType.ToLower() == "switch"))
                        {
                            return string.Format(this.Prefix + "[{0}]${1} = {2}", this.DataType.ToLower(), this.Name, this.Value);
                        }
                        else
                        {
                            return string.Format(this.Prefix + "[{0}]${1} = {2}", this.DataType.ToLower(), this.Name, this.Value);
                        }
                    }
                }
            }
        }

    }
}
