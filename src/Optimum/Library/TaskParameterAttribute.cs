/*
 * Marks a property as a task parameter, optionally carrying a default value as a string; the
 * parameterless form leaves it null.
 */
using System;

namespace Optimum.Library
{
	[System.AttributeUsage(System.AttributeTargets.Property)]
	public class TaskParameterAttribute : Attribute
	{
		public TaskParameterAttribute() { }
		public TaskParameterAttribute(string defaultValue)
		{
			DefaultValue = defaultValue;
		}
		public string DefaultValue { get; }
	}

}
