// Stand-in for the maker's BR.Core framework: the base of every activity and the attributes that
// describe activities to the designer. Only the members that the parts call are here.
using System;
using BR.Remote;

namespace BR.Core
{
    /// <summary>
    /// Base of every activity that the robot's engine runs as a script step.
    /// </summary>
    public abstract class Activity
    {
        /// <summary>
        /// Runs the step with the chosen option.
        /// </summary>
        public abstract void Execute(int? optionID);

        /// <summary>
        /// Text of the step in design mode.
        /// </summary>
        public abstract string GetRepresentation(int? optionID);

        /// <summary>
        /// The runtimer that runs the step elsewhere; none by default, so the step runs here.
        /// </summary>
        public virtual IRemoteRuntimer GetRemoteRuntimer(int? selectedOption) => null;

        /// <summary>
        /// Nothing pauses or cancels a step here, so this returns at once.
        /// </summary>
        protected void CheckPauseOrCancel()
        {
        }
    }
}

namespace BR.Core.Attributes
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
    public sealed class LocalizableScreenNameAttribute : Attribute
    {
        public LocalizableScreenNameAttribute(string resourceName, Type resourceType) { }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
    public sealed class LocalizableDescriptionAttribute : Attribute
    {
        public LocalizableDescriptionAttribute(string resourceName, Type resourceType) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class LocalizableOptionListAttribute : Attribute
    {
        public LocalizableOptionListAttribute(Type resourceType, params string[] resourceNames) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class LocalizableOptionsDescriptionsAttribute : Attribute
    {
        public LocalizableOptionsDescriptionsAttribute(Type resourceType, params string[] resourceNames) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class TagsAttribute : Attribute
    {
        public TagsAttribute(params string[] tags) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PathIndexAttribute : Attribute
    {
        public PathIndexAttribute(int x, int y) { }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class OptionsAttribute : Attribute
    {
        public OptionsAttribute(params int[] options) { }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class IsRequiredAttribute : Attribute
    {
    }
}
