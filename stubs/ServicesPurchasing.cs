// Plain stand-in for the billing service, Unity Purchasing (UnityEngine.Purchasing) and its receipt
// check (UnityEngine.Purchasing.Security). Written from how the game's scripts call them. Nothing
// is ever paid: a purchase the game starts fails, and only a test's own Host.DeliverPurchase hands
// a purchase with a receipt to the game. No receipt can be checked here.
using System;
using System.Collections.Generic;
using UnityEngine.Purchasing;

namespace UnityEngine.Purchasing
{
	public enum ProductType
	{
		NonConsumable,
	}

	public enum PurchaseProcessingResult
	{
		Complete,
	}

	public enum PurchaseFailureReason
	{
		PurchasingUnavailable,
		ProductUnavailable,
	}

	public enum InitializationFailureReason
	{
		PurchasingUnavailable,
	}

	public sealed class ProductDefinition
	{
		internal ProductDefinition(string id)
		{
			this.id = id;
		}

		public string id { get; }
	}

	public sealed class ProductMetadata
	{
		public string localizedTitle { get; internal set; } = string.Empty;
		public string localizedDescription { get; internal set; } = string.Empty;
		public string localizedPriceString { get; internal set; } = string.Empty;
	}

	public sealed class Product
	{
		internal Product(ProductDefinition definition)
		{
			this.definition = definition;
			metadata = new ProductMetadata { localizedTitle = definition.id };
		}

		public ProductDefinition definition { get; }
		public ProductMetadata metadata { get; }
		public string receipt { get; internal set; }
		public bool hasReceipt { get { return !string.IsNullOrEmpty(receipt); } }
	}

	public sealed class ProductCollection
	{
		internal readonly List<Product> m_products = new List<Product>();

		/// <summary>
		/// The product with that id, or null.
		/// </summary>
		public Product WithID(string id)
		{
			foreach (Product product in m_products)
			{
				if (product.definition.id == id)
				{
					return product;
				}
			}
			return null;
		}
	}

	public sealed class PurchaseEventArgs
	{
		internal PurchaseEventArgs(Product product)
		{
			purchasedProduct = product;
		}

		public Product purchasedProduct { get; }
	}

	public interface IExtensionProvider
	{
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(string productId);
	}

	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args);
		void OnPurchaseFailed(Product product, PurchaseFailureReason error);
	}

	public sealed class StandardPurchasingModule
	{
		static readonly StandardPurchasingModule s_instance = new StandardPurchasingModule();

		StandardPurchasingModule()
		{
		}

		public static StandardPurchasingModule Instance()
		{
			return s_instance;
		}
	}

	public sealed class ConfigurationBuilder
	{
		internal readonly List<ProductDefinition> m_products = new List<ProductDefinition>();

		ConfigurationBuilder()
		{
		}

		public static ConfigurationBuilder Instance(StandardPurchasingModule module)
		{
			return new ConfigurationBuilder();
		}

		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			m_products.Add(new ProductDefinition(id));
			return this;
		}
	}

	public static class UnityPurchasing
	{
		internal static IStoreListener s_listener;
		internal static StoreController s_controller;

		/// <summary>
		/// Answers OnInitialized at once with a controller holding the builder's products.
		/// </summary>
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			StoreController controller = new StoreController(listener);
			foreach (ProductDefinition definition in builder.m_products)
			{
				controller.products.m_products.Add(new Product(definition));
			}
			s_listener = listener;
			s_controller = controller;
			Host.Report("Unity IAP: initialised, " + controller.products.m_products.Count + " products");
			listener.OnInitialized(controller, new ExtensionProvider());
		}

		internal static void Reset()
		{
			s_listener = null;
			s_controller = null;
		}
	}

	internal sealed class ExtensionProvider : IExtensionProvider
	{
	}

	internal sealed class StoreController : IStoreController
	{
		readonly IStoreListener m_listener;

		internal StoreController(IStoreListener listener)
		{
			m_listener = listener;
			products = new ProductCollection();
		}

		public ProductCollection products { get; }

		/// <summary>
		/// Nothing can be paid here: always answers OnPurchaseFailed, with no receipt.
		/// </summary>
		public void InitiatePurchase(string productId)
		{
			Product product = products.WithID(productId);
			PurchaseFailureReason reason = PurchaseFailureReason.PurchasingUnavailable;
			if (product == null)
			{
				product = new Product(new ProductDefinition(productId));
				reason = PurchaseFailureReason.ProductUnavailable;
			}
			Host.Report("Unity IAP: purchase of " + productId + " failed (" + reason + ")");
			m_listener.OnPurchaseFailed(product, reason);
		}
	}
}

namespace UnityEngine.Purchasing.Security
{
	public class IAPSecurityException : Exception
	{
		public IAPSecurityException(string message) : base(message)
		{
		}
	}

	public static class GooglePlayTangle
	{
		public static byte[] Data()
		{
			return new byte[0];
		}
	}

	public static class AppleTangle
	{
		public static byte[] Data()
		{
			return new byte[0];
		}
	}

	public sealed class CrossPlatformValidator
	{
		public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId)
		{
		}

		/// <summary>
		/// No receipt can be checked here: always throws IAPSecurityException.
		/// </summary>
		public void Validate(string receipt)
		{
			throw new IAPSecurityException("no receipt can be validated by the stand-in");
		}
	}
}

namespace UnityEngine
{
	public static partial class Host
	{
		/// <summary>
		/// Hands a paid purchase of a product with the given receipt to the game's store listener
		/// (its ProcessPurchase), as the store would. Only tests call this. Exceptions from the
		/// listener reach the caller.
		/// </summary>
		public static PurchaseProcessingResult DeliverPurchase(string productId, string receipt)
		{
			if (UnityPurchasing.s_listener == null)
			{
				throw new InvalidOperationException("Unity Purchasing was not initialised: no store listener");
			}
			// A product of its own carries the receipt: the controller's products keep none, so a
			// later InitiatePurchase still fails unpaid.
			Product known = UnityPurchasing.s_controller.products.WithID(productId);
			Product product = new Product(known != null ? known.definition : new ProductDefinition(productId));
			product.receipt = receipt;
			Report("Unity IAP: purchase of " + productId + " delivered");
			return UnityPurchasing.s_listener.ProcessPurchase(new PurchaseEventArgs(product));
		}
	}
}
