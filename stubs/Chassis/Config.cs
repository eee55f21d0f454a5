// Stand-in for the in-house chassis: the attribute that binds a config class to a settings section.
using System;

namespace Braroro.Elvovia.TC.Libs.Abstractions.Config
{
    // (sectionName): bound from that section by RegisterConfig.
    // (interfaceType): found at Initialize, bound from the section named after the class and
    // registered as that interface.
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ConfigSectionAttribute : Attribute
    {
        public ConfigSectionAttribute(string sectionName)
        {
            this.SectionName = sectionName;
        }

        public ConfigSectionAttribute(Type interfaceType)
        {
            this.InterfaceType = interfaceType;
        }

        internal string SectionName { get; }

        internal Type InterfaceType { get; }
    }
}
