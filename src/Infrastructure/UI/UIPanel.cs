/*
 * Base for panels that UIFactory instantiates through Addressables. Subclasses supply Open and
 * Close, and Dispose passes the instance back to Addressables, which destroys it.
 */
using System;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;
using System.Threading;

namespace Code.Infrastructure.UI
{
	public abstract class UIPanel : MonoBehaviour, IDisposable
	{ 
		public UIPanelType PanelType { get; set; }
		
		public abstract UniTask Open(CancellationToken cancellationToken = default);
		public abstract UniTask Close(CancellationToken cancellationToken = default);

		public void Dispose()
		{
			Addressables.ReleaseInstance(gameObject);
		}
	}
}
