using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Engine
{
	/// <summary>
	/// A reel symbol, shared by every payout and paytable shelf that names it.
	/// </summary>
	public class Symbol
	{
		public string Name;
	}

	/// <summary>
	/// What Count of a Symbol on a line pays (Amount, per unit bet).
	/// </summary>
	public class Payout
	{
		public Symbol Symbol;
		public int Count;
		public double Amount;
	}

	/// <summary>
	/// One row of the help paytable: Type "Seperator", "Text" or "Symbol", its text, its sprite
	/// ("name" or "name:column:rows") and the experiment variant it is shown for.
	/// </summary>
	public class PaytableShelf
	{
		public string Type;
		public string Text;
		public string Image;
		public Symbol Symbol;
		public string Experiment;
		public int Variant;
	}

	/// <summary>
	/// A slot machine's config file ("&lt;machine&gt;Config"): payouts, help paytable layout and the
	/// help dialog's payout multiplier. Symbols are named in the file and read as shared instances.
	/// </summary>
	public class SlotConfig
	{
		public string Name;
		public double HelpDialogMultiplier;
		public List<Payout> Payouts = new List<Payout>();
		public List<PaytableShelf> PaytableLayout;

		public static SlotConfig FromFile(Stream stream)
		{
			JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };
			options.Converters.Add(new SymbolByName());
			return JsonSerializer.Deserialize<SlotConfig>(stream, options);
		}

		private class SymbolByName : JsonConverter<Symbol>
		{
			private Dictionary<string, Symbol> Symbols = new Dictionary<string, Symbol>();

			public override Symbol Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
			{
				string name = reader.GetString();
				Symbol symbol;
				if (!this.Symbols.TryGetValue(name, out symbol))
				{
					symbol = new Symbol { Name = name };
					this.Symbols[name] = symbol;
				}
				return symbol;
			}

			public override void Write(Utf8JsonWriter writer, Symbol value, JsonSerializerOptions options)
			{
				writer.WriteStringValue(value.Name);
			}
		}
	}
}
