/*
 * Reads a named parameter of the hosting plugin. GetParam hands the lookup to the static Getter,
 * which can be replaced. The default getter scans the HTML plugin element's children for one whose
 * "name" property matches and returns that child's "value".
 */
using System.Linq;
using System.Windows;
using System.Windows.Browser;

namespace NExtensions 
{
	public static class ApplicationExtensions 
	{
		static ApplicationExtensions()
		{
			Getter = new HtmlApplicationParametersGetter();
		}

		public static IApplicationParametersGetter Getter { get; set; }

		public static string GetParam(this Application application, string name)
		{
			return application.GetParam(name, null);
		}

		public static string GetParam(this Application application, string name, System.StringComparer stringComparer)
		{
			return Getter.GetParam(application, name, stringComparer);
		}
	}

	public class HtmlApplicationParametersGetter : IApplicationParametersGetter
	{
		public string GetParam(Application application, string key, System.StringComparer stringComparer)
		{
			// A null comparer falls back to current-culture comparison, which is case-sensitive.
			stringComparer = stringComparer ?? System.StringComparer.CurrentCulture;
			// The first matching child wins; if none matches, or its value is not a string, the
			// result is null.
			return HtmlPage.Plugin.Children.Select(child =>
				new { child, name = child.GetProperty("name") as string }
			).Select(a =>
				new { a, value = a.child.GetProperty("value") as string }
			).Where(a =>
				stringComparer.Compare(key, a.a.name) == 0
			).Select(a =>
				a.value
			).FirstOrDefault();
		}
	}
}
