using UnityEngine;



namespace FactoryIO.Scripting
{
	public class DORRERIXProxy : GenericDriverProxy
	{
		internal DORRERIXProxy(DORRERIXDriver driver) : base(driver)
		{
		}
	}
}
