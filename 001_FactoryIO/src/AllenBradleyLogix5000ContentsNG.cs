/*
 * Binds the shared Allen-Bradley contents to the Logix5000 driver before base initialization reads
 * the proxy.
 */
using UnityEngine;

public class AllenBradleyLogix5000ContentsNG : AllenBradleyContentsNG {
	protected override void Awake() {

		this.allenBradleyProxy = new FactoryIO.Scripting.AllenBradleyProxy(DriverManager.Instance.AllenBradleyLogix5000);
		
		base.Awake();
	}
}
