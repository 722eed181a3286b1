using UnityEngine;



namespace FactoryIO.Scripting
{
	public class ControlIOProxy : GenericDriverProxy
	{
		internal ControlIOProxy(ControlIODriver driver) : base(driver)
		{
		}
	}
}
