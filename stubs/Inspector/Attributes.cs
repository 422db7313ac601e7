// Stand-ins for the inspector attributes of Alchemy.Inspector and Unity.VisualScripting (no effect
// outside the editor), and Visual Scripting's AddComponent on a component.
using System;
using UnityEngine;

namespace Alchemy.Inspector
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TabGroupAttribute : Attribute
    {
        public TabGroupAttribute(string groupName)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ShowIfAttribute : Attribute
    {
        public ShowIfAttribute(string condition)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideIfAttribute : Attribute
    {
        public HideIfAttribute(string condition)
        {
        }
    }
}

namespace Unity.VisualScripting
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class DoNotSerializeAttribute : Attribute
    {
    }

    public static class ComponentHolderProtocol
    {
        public static T AddComponent<T>(this Component component) where T : Component => component.gameObject.AddComponent<T>();
    }
}
