/*
 * Loads the store's product list and runs purchases through the native layer. RequestProductList
 * shares one pending or successful future and fills a single Store object when the list arrives,
 * so later lookups can read it synchronously. Purchase keeps a promise by purchase id, plus a map
 * from that id to the product. Status updates and the completion event use this map to report
 * which product they concern. A map entry is removed once a purchase reaches a final status.
 */
using System;
using System.Collections.Generic;
using King.Core;
using King.Core.Future;
using ValleMex;
using ValleMex.Unity.Util;
using UnityEngine;

namespace ValleMex.Unity
{
    /// <summary>
    /// Holds a product's info plus one part per ProductPartCount, in native index order.
    /// </summary>
    [Serializable]
    public class StoreProduct
    {
        public StoreProductInfo Info;
        public StoreProductPart[] Part;
    }

    /// <summary>
    /// Id is never set by ValleMexStore; only Products is filled.
    /// </summary>
    [Serializable]
    public class Store
    {
        public uint Id;
        public StoreProduct[] Products;
    }

    public class ValleMexStore : IValleMexEventHandler
    {
        public event Action<PurchaseEvent> PurchaseStatusUpdated;

        /// <summary>
        /// Holds the list future while it is pending or after it has succeeded. It is cleared on
        /// error so that the next call asks the native layer again.
        /// </summary>
        private Future<Store> productListRequest;
        private Store store;
        private EventDispatcher eventDispatcher;

        private SharedPromiseContainer requestStoreProductListPromises = new SharedPromiseContainer();
        private TypeIndexedSharedPromiseContainer<long> requestStorePurchases = new TypeIndexedSharedPromiseContainer<long>();
        /// <summary>
        /// Maps a purchase request id to its product id. An entry is added when a purchase starts
        /// and is read by status and completion events.
        /// </summary>
        private Dictionary<long, uint> purchaseProductIdMap = new Dictionary<long, uint>();

        public ValleMexStore(EventDispatcher eventDispatcher) 
        {
            this.eventDispatcher = eventDispatcher;
        }

        /// <summary>
        /// Repeated calls share one future, so only one native list request is made while it is
        /// pending or after it has succeeded. The container is given a 20 second timeout for this
        /// request.
        /// </summary>
        public Future<Store> RequestProductList()
        {
            if (productListRequest != null)
            {
                return productListRequest;
            }

            var requestId = ValleMex.StoreRequestProducts();
            var promise = requestStoreProductListPromises.Create<Store>(requestId, timeoutInSeconds: 20f);
            productListRequest = promise.Future;
            // Attached before the -1 check so that an immediate rejection also clears the cached
            // future.
            promise.Future.Error += (int arg1, string arg2, object arg3) =>
            {
                productListRequest = null;
            };
            if (requestId == -1)
            {
                // We failed starting the request
                requestStoreProductListPromises.Remove(requestId);
                promise.Reject(0, "Failed to start requesting product list");
            }
            return promise.Future;
        }

        public StoreProduct GetProductById(uint productId)
        {
            if (store != null)
            {
                for (int i = 0; i < store.Products.Length; ++i)
                {
                    if (store.Products[i].Info.ProductId == productId)
                    {
                        return store.Products[i];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns null until a product list has arrived.
        /// </summary>
        public StoreProduct[] GetProducts(int storeId = -1)
        {
            if (store != null)
            {
                return store.Products;
            }
            return null;
        }

        /// <summary>
        /// The mapping is made only for purchases that started. Dictionary.Add throws if the same
        /// request id is already mapped.
        /// </summary>
        public Future<uint> Purchase(uint productId, string placement)
        {
            var requestId = ValleMex.StorePurchase(productId, placement);
            var promise = requestStorePurchases.Create<uint>(requestId);
            if (requestId == -1)
            {
                requestStorePurchases.Remove(requestId);
                promise.Reject(-1, "Failed to start store purchase");
            }
            else
            {
                purchaseProductIdMap.Add(requestId, productId);
            }
            return promise.Future;
        }

        void IValleMexEventHandler.ProcessEvent(ValleMexEvent e)
        {
            if(e.Data == IntPtr.Zero)
            {
                return;
            }

            switch (e.Type)
            {
                case EventType.StoreProductsRequestCompleted:
                {
                    var result = e.Data.As<RequestProductsCompletedEvent>().Value;
                    HandleStoreProductListRequestCompleted(result);
                    break;
                }
                case EventType.StorePurchaseStatusUpdated:
                {
                    var result = e.Data.As<PurchaseStatusUpdatedEvent>().Value;
                    HandleStorePurchaseUpdated(result);
                    break;
                }
                case EventType.StorePurchaseCompleted:
                {
                    var result = e.Data.As<PurchaseCompletedEvent>().Value;
                    HandlePurchaseCompleted(result);
                    break;
                }
            }
        }

        private void HandleStoreProductListRequestCompleted(RequestProductsCompletedEvent result)
        {
            var promise = requestStoreProductListPromises.Pop(result.RequestId);
            if (promise == null)
            {
                // Rogue message that we don't know about
                return;
            }
            if (result.Status == ProductsStatus.ProductsSuccess)
            {
                // The same Store object is reused and only its Products array is replaced, so
                // anyone already holding the resolved Store sees the new list.
                if(store == null) 
                {
                    store = new Store();
                }
                uint numProducts = ValleMex.StoreGetProductInfoCount();
                store.Products = new StoreProduct[numProducts];
                for (uint i = 0; i < numProducts; ++i)
                {
                    store.Products[i] = CreateProduct(i);
                }
                promise.Resolve(store);
            }
            else
            {
                promise.Reject(0, "Failed to get product list");
            }
        }

        /// <summary>
        /// Returns null when the native layer has no info at this index, which leaves a null slot
        /// in Products.
        /// </summary>
        private StoreProduct CreateProduct(uint index) 
        {
            StoreProductInfo? productInfo = ValleMex.StoreGetProductInfoByIndex(index);
            if(!productInfo.HasValue)
            {
                return null;
            }
            StoreProduct product = new StoreProduct();
            product.Info = productInfo.Value;
            product.Part = new StoreProductPart[product.Info.ProductPartCount];
            for(uint i = 0; i < product.Info.ProductPartCount; ++i)
            {
                StoreProductPart? productPart = ValleMex.StoreGetProductPartByIndex(product.Info.ProductId, i);
                product.Part[i] = productPart.Value;
            }
            return product;
        }

        private void HandleStorePurchaseUpdated(PurchaseStatusUpdatedEvent result)
        {
            // Stays 0 when the purchase id is not in the map, that is, when the purchase was not
            // started through Purchase on this instance.
            uint productId = 0;
            purchaseProductIdMap.TryGetValue(result.PurchaseId, out productId);
            PurchaseEvent purchaseEvent = new PurchaseEvent(PurchaseEventType.StatusUpdated, productId, result.Status);
            Debug.Log(result.Status);
            if (PurchaseStatusUpdated != null)
            {
                PurchaseStatusUpdated(purchaseEvent);
            }
            eventDispatcher.Dispatch<PurchaseEvent>(purchaseEvent);
        }

        /// <summary>
        /// Example: purchase id 42 mapped to product 1001 that completes with Success resolves with
        /// 1001, dispatches a Complete event and drops the mapping. Error and other final statuses
        /// reject with -1 and the product id in the message. ErrorPurchaseInProgress settles
        /// nothing, dispatches nothing and keeps the mapping.
        /// </summary>
        private void HandlePurchaseCompleted(PurchaseCompletedEvent result)
        {
            var promise = requestStorePurchases.Pop(result.PurchaseId);
            if (promise == null)
            {
                // Rogue message that we don't know about
                return;
            }
            uint productId = 0;
            purchaseProductIdMap.TryGetValue(result.PurchaseId, out productId);
            if (result.Status == PurchaseStatus.Success)
            {
                promise.Resolve(productId);
            }
            else if (result.Status == PurchaseStatus.Error)
            {
                Debug.LogError(result.Status);
                promise.Reject(-1, "Error occurred with purchase.\nProduct Id: " + productId);
            }
            else if (result.Status != PurchaseStatus.ErrorPurchaseInProgress)
            {
                Debug.LogWarning(result.Status);
                promise.Reject(-1, result.Status.ToString() + "\nProduct Id: " + productId);
            }

            if (result.Status != PurchaseStatus.ErrorPurchaseInProgress)
            {
                eventDispatcher.Dispatch<PurchaseEvent>(new PurchaseEvent(PurchaseEventType.Complete, productId, result.Status));
                purchaseProductIdMap.Remove(result.PurchaseId);
            }
        }
    }
}
