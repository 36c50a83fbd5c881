/*
 * Receives key and value string pairs through a single Handle method.
 */
using System;

namespace Gettext.Cs
{
	public interface IGettextParserRequestor
	{
		void Handle(String key, String value);
	}
}
