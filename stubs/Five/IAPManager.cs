// Stand-in for the studio framework's Five.IAPManager and Five.Module.Launcher (framework not available here):
// the store listener with its receipt validation hooks, and the launchers that start SDKs and the store.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

namespace Five
{
	/// <summary>Listens to the store: a paid purchase passes customReceiptValidation (every handler must accept)
	/// before onReceiptValidated and the Success callback; a failure raises onPurchaseFailed(cancelled).</summary>
	public class IAPManager : Singleton<IAPManager>, IStoreListener
	{
		public enum PurchaseResult
		{
			Success,
			Failed,
			Cancelled
		}

		public event Func<PurchaseEventArgs, bool> customReceiptValidation;
		public event Action<string> onReceiptValidated;
		public event Action<bool> onPurchaseFailed;

		IStoreController controller;
		string pendingId;
		Action<PurchaseResult> pendingCallback;

		public string GetProductCompletePrice(string id)
		{
			Product product = controller?.products.WithID(id);
			return product != null ? product.metadata.localizedPriceString : "";
		}

		public void Purchase(string id, Action<PurchaseResult> callback = null)
		{
			if (controller == null)
			{
				Debug.Log("IAPManager: store not initialized, cannot purchase " + id);
				onPurchaseFailed?.Invoke(false);
				callback?.Invoke(PurchaseResult.Failed);
				return;
			}
			pendingId = id;
			pendingCallback = callback;
			controller.InitiatePurchase(id);
		}

		public void Restore(Action<bool> callback)
		{
			if (controller == null)
			{
				Debug.Log("IAPManager: store not initialized, nothing restored");
				callback?.Invoke(false);
				return;
			}
			controller.RestoreTransactions(callback);
		}

		public void OnInitialized(IStoreController controller)
		{
			this.controller = controller;
		}

		public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
		{
			string id = e.purchasedProduct.definition.id;
			bool valid = true;
			if (customReceiptValidation != null)
			{
				foreach (Func<PurchaseEventArgs, bool> validation in customReceiptValidation.GetInvocationList())
				{
					valid &= validation(e);
				}
			}
			Action<PurchaseResult> callback = id == pendingId ? TakeCallback() : null;
			if (valid)
			{
				onReceiptValidated?.Invoke(id);
				callback?.Invoke(PurchaseResult.Success);
			}
			else
			{
				Debug.Log("IAPManager: receipt of " + id + " rejected");
				onPurchaseFailed?.Invoke(false);
				callback?.Invoke(PurchaseResult.Failed);
			}
			return PurchaseProcessingResult.Complete;
		}

		public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
		{
			bool cancelled = reason == PurchaseFailureReason.UserCancelled;
			Action<PurchaseResult> callback = TakeCallback();
			onPurchaseFailed?.Invoke(cancelled);
			callback?.Invoke(cancelled ? PurchaseResult.Cancelled : PurchaseResult.Failed);
		}

		Action<PurchaseResult> TakeCallback()
		{
			Action<PurchaseResult> callback = pendingCallback;
			pendingId = null;
			pendingCallback = null;
			return callback;
		}
	}
}

namespace Five.Module.Launcher
{
	public interface ILauncher
	{
		void Launch(Action onDone);
	}

	/// <summary>Launches each launcher once (one launched before just reports done) and reports the share done.</summary>
	public static class EzLauncher
	{
		public static Action<float> onProgress;
		static List<ILauncher> launched = new List<ILauncher>();

		public static void Launch(params ILauncher[] launchers)
		{
			int done = 0;
			foreach (ILauncher launcher in launchers)
			{
				bool reported = false;
				Action onDone = delegate
				{
					if (reported)
					{
						return;
					}
					reported = true;
					done++;
					onProgress?.Invoke((float)done / launchers.Length);
				};
				if (launched.Contains(launcher))
				{
					onDone();
				}
				else
				{
					launched.Add(launcher);
					launcher.Launch(onDone);
				}
			}
		}
	}

	/// <summary>Initialises the store with the products added and the listener.</summary>
	public class IAPLauncher : ILauncher
	{
		IStoreListener listener;
		readonly List<ProductDefinition> products = new List<ProductDefinition>();

		public IAPLauncher SetListener(IAPManager manager)
		{
			listener = manager;
			return this;
		}

		public IAPLauncher AddProduct(string id, ProductType type)
		{
			products.Add(new ProductDefinition(id, type));
			return this;
		}

		public void Launch(Action onDone)
		{
			Store.Initialize(listener, products.ToArray());
			onDone?.Invoke();
		}
	}
}
