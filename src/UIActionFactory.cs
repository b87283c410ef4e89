/*
 * Creates and starts player actions. Both methods build the AbstractDo through the DI container,
 * highlight its button when it has an ID and a highlighter is present, and call Activate before
 * returning the action. FromTypeString resolves the type from a name at runtime, while FromType
 * takes a compile-time type.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New)]
public class UIActionFactory {
	[Inject]
	[NotNull]
	DiContainer diContainer;

	[Inject(Optional = true)]
	WelmeraButtonLockerHighlighter highlighter;

	/// <summary>
	/// Generici nix dynamische type aufruffn
	/// </summary>
	[NotNull]
	public AbstractDo FromTypeString([NotNull] string type) {
		if(type == null) {
			throw new ArgumentNullException(nameof(type));
		}

		// A name without an assembly is only found in the calling assembly or the core library.
		Type t = Type.GetType(type);
		if(t == null) {
			throw new ArgumentException("Type not found for name " + type + ".");
		}

		if(diContainer == null) {
			// Injects itself on first use when the factory was created outside the container.
			this.Inject();
		}

		try {
			AbstractDo instance = (AbstractDo)diContainer.Instantiate(t);
			string? id = instance.ButtonID();
			if(id != null) {
				highlighter?.SetButtonHighlighted(id, true);
			}

			instance.Activate();
			return instance;
		} catch(Exception ex) {
			// Wraps every failure with the type name, including a failed cast when the type is not
			// an AbstractDo.
			throw new Exception("Error instantiating action of type " + type, ex);
		}
	}

	[NotNull]
	public T FromType<T>() where T : AbstractDo {
		if(diContainer == null) {
			this.Inject();
		}

		T instance = diContainer.Instantiate<T>();
		string? id = instance.ButtonID();
		if(id != null) {
			highlighter?.SetButtonHighlighted(id, true);
		}

		instance.Activate();
		return instance;
	}
}
