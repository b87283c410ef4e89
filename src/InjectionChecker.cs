/*
 * Declares a marker attribute, and a CheckInjection extension method on any object whose body is
 * empty.
 */
using System;
using JetBrains.Annotations;

public class CheckInjectionAttribute : Attribute
{
}

public static class InjectionChecker
{
	public static void CheckInjection([NotNull] this object o, [NotNull] string origin = "")
	{
	}
}
