/*
 * Types for the product list. ProductModel is the request, with paging and a product id.
 * ProductResposne wraps the returned ProductClass list, and each product holds its features as
 * ProductFeatureViewModel entries. ProductClass mixes fields loaded from the host with view state
 * that raises change notifications: description visibility, selection, image, display amount and
 * gift flag.
 */
using System;
using System.Collections.Generic;
using Mint.Common;
using Xamarin.CommunityToolkit.ObjectModel;

namespace Mint.Model
{
    public class ProductModel
    {
       public PagerParams PagerParams { get; set; }
        public int ProductId { get; set; }
    }

    
    public class ProductResposne : ResponseBaseClass
    {
        public List<ProductClass> data { get; set; }
    }
    public class ProductClass : ObservableObject
    {
        private bool _isVisibalDescp;
        private bool _isSelected;
        public long Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public HostServices.ProductType ProductType { get; set; }
        /// <summary>
        /// Amount, DiscountAmount, DiscountPercentage and TotalAmount are each taken as supplied.
        /// Nothing here derives one from another or checks that they agree.
        /// </summary>
        public decimal Amount { get; set; }
        public decimal DiscountAmount { get; set; }
        public double DiscountPercentage { get; set; }
        public decimal TotalAmount { get; set; }
        public bool? IsActive { get; set; }
        public DateTime CreateDate { get; set; }
        public DateTime ModifiedDate { get; set; }
        public List<ProductFeatureViewModel> ProductFeatures { get; set; }
        public bool IsVisibalDescp { get { return _isVisibalDescp; } set { SetProperty(ref _isVisibalDescp, value); } }

        public bool IsSelected { get { return _isSelected; } set { SetProperty(ref _isSelected, value); } }

        private string _imageUrl;
        public string ImageUrl { get { return _imageUrl; } set { SetProperty(ref _imageUrl, value); } }

        private string _displayAMount;
        /// <summary>
        /// A string kept apart from the decimal amounts. Nothing in this class formats it from
        /// them, so it must be assigned.
        /// </summary>
        public string DisplayAMount { get { return _displayAMount; } set { SetProperty(ref _displayAMount, value); } }


        private bool _isGift;
        public bool IsGift { get { return _isGift; } set { SetProperty(ref _isGift, value); } }
        /// <summary>
        /// ButtonTitle and Url raise no notifications, so a change after binding does not refresh
        /// the view.
        /// </summary>
        public string ButtonTitle { get; set; }
        public string Url { get; set; }
    }
    public class ProductFeatureViewModel
    {
        public long Id { get; set; }
        public long ProductId { get; set; }
        public string FeatureName { get; set; }
        public bool? IsActive { get; set; }
        public DateTime CreateDate { get; set; }
        public DateTime ModifiedDate { get; set; }
    }
}
