// Stand-in for Boo's runtime (Boo.Lang.dll), served by no registry: only what RybkaCall calls.
namespace Boo.Lang.Runtime
{
	public static class RuntimeServices
	{
		public static object SetProperty(object target, string name, object value)
		{
			target.GetType().GetProperty(name).SetValue(target, value);
			return value;
		}
	}
}
