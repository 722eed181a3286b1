/*
 * Binds the shared Allen-Bradley contents to the Micro800 driver before base initialization reads
 * the proxy.
 */
using UnityEngine;

public class AllenBradleyMicro800ContentsNG : AllenBradleyContentsNG {
	protected override void Awake() {

		this.allenBradleyProxy = new FactoryIO.Scripting.AllenBradleyProxy(DriverManager.Instance.AllenBradleyMicro800);

		base.Awake();
	}
}
