using System.Reflection;
using Sydano.Communication.Robot;
namespace RuntimeHooks{
internal static class ActionHelper{
/// <summary>
/// Runs the action if there is one, then always returns true.
/// </summary>
public static bool InvokeThenTrue(System.Action p){
if(p != null){p();}
return true;
}
/// <summary>
/// Runs the action if there is one, then always returns false.
/// </summary>
public static bool InvokeThenFalse(System.Action p){
if(p != null){p();}
return false;
}
/// <summary>
/// Every lookup stops quietly when it comes back null, so the method never throws for something
/// that is missing.
/// </summary>
public static void ConfigureHook(bool p){
Assembly assembly=Assembly.GetAssembly(typeof(SydanoFRVarProxy));
if(assembly==(Assembly)null)return;
System.Type type=assembly.GetType("Sydano.Communication.Robot.Properties.Resources");
if(type==(System.Type)null)return;
// The resource manager property is non-public and static, so it is read by reflection.
object resMgrObj=type.InvokeMember("ResourceManager", BindingFlags.GetProperty | BindingFlags.NonPublic | BindingFlags.Static, null, null, new object[0]);
if(resMgrObj==null)return;
FieldInfo innerFieldInfo = resMgrObj.GetType().GetField("disableToAccessComObject", BindingFlags.Instance | BindingFlags.NonPublic);
if(innerFieldInfo==(FieldInfo)null)return;
innerFieldInfo.SetValue(resMgrObj, p);
}}}
