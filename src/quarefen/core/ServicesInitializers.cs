/*
 * Service.Init first stores an Agent from AgentManager and then calls the subclass's DoInit.
 * Service<SS> sets its settings first, either looked up through Services or passed in, so DoInit
 * can already read them.
 */
using UnityEngine;


namespace quarefen.core
{
	public abstract class AbstractService {
		public static implicit operator bool(AbstractService service) {
			return !(service == null);
		}
	}

	public abstract class Service : AbstractService {

		protected Agent agent;

		public virtual void Init() {
			agent = AgentManager.GetAgent();
			DoInit();
		}

		protected abstract void DoInit();
	}

	public abstract class Service<SS> : Service where SS : ServiceSettings {
		protected SS settings;

		public override void Init () {
			settings = Services.GetServiceSettings<SS>();
			base.Init ();
		}

		public void Init(SS settings) {
			this.settings = settings;
			base.Init ();
		}
    }
}
