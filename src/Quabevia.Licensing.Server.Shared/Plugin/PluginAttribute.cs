/*
 * Attribute holding a plugin's name, publisher and description in readonly fields that its one
 * constructor sets; with no AttributeUsage it may mark any target.
 */
using System;

namespace Quabevia.Licensing.Server.Shared.Plugin
{
    public class PluginAttribute : Attribute
    {
        public readonly string Name;
        public readonly string Publisher;
        public readonly string Description;

        public PluginAttribute(string name, string publisher, string description)
        {
            Name = name;
            Publisher = publisher;
            Description = description;
        }
    }
}
