/// <summary>
/// Empty subclass; all its behaviour comes from UnitySingleton&lt;Singleton&gt;.
/// </summary>
public class Singleton : UnitySingleton<Singleton>
{


}
