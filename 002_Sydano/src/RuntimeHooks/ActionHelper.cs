/*
 * Runs an optional action and returns a fixed bool. Also reaches the robot library's resources
 * class by reflection, to set a private flag on its resource manager.
 */
using System.Reflection;
using Sydano.Communication.Robot;
namespace RuntimeHooks{
internal static class ActionHelper{
public static bool InvokeThenTrue(System.Action action){
if(action != null){action();}
return true;
}
public static bool InvokeThenFalse(System.Action action){
if(action != null){action();}
return false;
}
public static void ConfigureHook(bool disable){
Assembly assembly=Assembly.GetAssembly(typeof(SydanoFRVarProxy));
// Each reflection step returns quietly when its member is missing, so the call changes nothing if
// the manager's runtime type has no such field.
if(assembly==null)return;
System.Type type=assembly.GetType("Sydano.Communication.Robot.Properties.Resources");
if(type==null)return;
object resMgrObj=type.InvokeMember("ResourceManager", BindingFlags.GetProperty | BindingFlags.NonPublic | BindingFlags.Static, null, null, new object[0]);
if(resMgrObj==null)return;
FieldInfo innerFieldInfo = resMgrObj.GetType().GetField("disableToAccessComObject", BindingFlags.Instance | BindingFlags.NonPublic);
if(innerFieldInfo==null)return;
innerFieldInfo.SetValue(resMgrObj, disable);
}}}
