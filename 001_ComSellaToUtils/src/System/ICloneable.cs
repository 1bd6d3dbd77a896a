/*
 * Declares an internal cloning contract in the System namespace, with one untyped Clone method.
 */
using System;
using System.Windows;

namespace System {
	internal interface ICloneable {
		object Clone ();
	}
}
