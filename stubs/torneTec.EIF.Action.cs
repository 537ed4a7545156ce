// Stand-in for the outside library torneTec.EIF.Action (the expression processor). Not the library
// itself: only the members that the plug-in uses, written from its calls.
using System;

namespace torneTec.EIF.Action
{
	public interface IFFunctionProcessor
	{
		long Evaluate(string text);
	}

	public static class Action
	{
		public static long ProcessAction(IFFunctionProcessor processor, string text)
		{
			return processor.Evaluate(text);
		}
	}

	/// <summary>
	/// Evaluates integer expressions: decimal and 0x hex numbers, + - * / %, unary minus and
	/// parentheses.
	/// </summary>
	public class FunctionProcessorStandard2 : IFFunctionProcessor
	{
		string text;
		int position;

		public long Evaluate(string text)
		{
			this.text = text;
			position = 0;
			long value = Sum();
			Skip();
			if (position != text.Length)
				throw new FormatException("Unexpected '" + text[position] + "' in: " + text);
			return value;
		}

		void Skip()
		{
			while (position < text.Length && char.IsWhiteSpace(text[position]))
				position++;
		}

		bool Take(char c)
		{
			Skip();
			if (position < text.Length && text[position] == c)
			{
				position++;
				return true;
			}
			return false;
		}

		long Sum()
		{
			long value = Product();
			while (true)
			{
				if (Take('+')) value += Product();
				else if (Take('-')) value -= Product();
				else return value;
			}
		}

		long Product()
		{
			long value = Unary();
			while (true)
			{
				if (Take('*')) value *= Unary();
				else if (Take('/')) value /= Unary();
				else if (Take('%')) value %= Unary();
				else return value;
			}
		}

		long Unary()
		{
			if (Take('-'))
				return -Unary();
			if (Take('('))
			{
				long value = Sum();
				if (!Take(')'))
					throw new FormatException("Missing ')' in: " + text);
				return value;
			}
			Skip();
			int start = position;
			bool hex = position + 1 < text.Length && text[position] == '0' && (text[position + 1] == 'x' || text[position + 1] == 'X');
			if (hex)
				start = position += 2;
			while (position < text.Length && Uri.IsHexDigit(text[position]) && (hex || char.IsDigit(text[position])))
				position++;
			if (start == position)
				throw new FormatException("Number expected in: " + text);
			string digits = text.Substring(start, position - start);
			return hex ? Convert.ToInt64(digits, 16) : long.Parse(digits);
		}
	}
}
