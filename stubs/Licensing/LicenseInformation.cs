// Stand-in for the licence file format of the vendor's licensing library
// (DalsaZo.Licensing.Objects.LicenseInformation): the licence as XML, one table each for the
// products, features and brandings and one row for the e-mail and the register prompts. It reads
// and writes that XML for real. The product's signing key is not in this build, so VerifySign
// refuses every licence and Sign throws.
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;

namespace DalsaZo.Licensing.Objects
{
    public class LicenseInformation : DataSet
    {
        public LicenseInformation() : base("LicenseInformation")
        {
            DataTable products = Tables.Add("Product");
            products.Columns.Add("Name", typeof(string));
            products.Columns.Add("Description", typeof(string));
            products.Columns.Add("IsTrial", typeof(bool)).DefaultValue = false;
            products.Columns.Add("ExpirationDate", typeof(DateTime));
            products.Columns.Add("ProductType", typeof(int)).DefaultValue = (int)Product.ProductTypeEnum.Individual;

            DataTable features = Tables.Add("Feature");
            features.Columns.Add("Name", typeof(string));
            features.Columns.Add("ExpirationDate", typeof(DateTime));
            features.Columns.Add("FeatureType", typeof(int)).DefaultValue = (int)Feature.FeatureTypeEnum.Owner;

            DataTable brandings = Tables.Add("Branding");
            brandings.Columns.Add("Name", typeof(string));
            foreach (string edge in new string[] { "FrameLeft", "FrameTop", "FrameRight", "FrameBottom", "LogoPadding" })
            {
                brandings.Columns.Add(edge, typeof(int)).DefaultValue = 0;
            }
            brandings.Columns.Add("FrameColor", typeof(int)).DefaultValue = Color.Black.ToArgb();
            brandings.Columns.Add("Logo", typeof(byte[]));
            brandings.Columns.Add("LogoType", typeof(int)).DefaultValue = (int)Branding.ImageType.Unknown;
            brandings.Columns.Add("LogoLocation", typeof(int)).DefaultValue = (int)BrandingCornerLocation.TopLeft;
            brandings.Columns.Add("LogoScaleValue", typeof(int)).DefaultValue = 100;

            DataTable registration = Tables.Add("Registration");
            registration.Columns.Add("EMail", typeof(string));
            registration.Columns.Add("IsRegisterPromptNeeded", typeof(bool)).DefaultValue = false;
            registration.Columns.Add("IsRegisterRequired", typeof(bool)).DefaultValue = false;
        }

        private IEnumerable<DataRow> Rows(string table)
        {
            return Tables[table].Rows.Cast<DataRow>();
        }

        private DataRow Registration
        {
            get { return Rows("Registration").FirstOrDefault(); }
        }

        public bool IsRegisterPromptNeeded
        {
            get { return Registration != null && (bool)Registration["IsRegisterPromptNeeded"]; }
        }

        public bool IsRegisterRequired
        {
            get { return Registration != null && (bool)Registration["IsRegisterRequired"]; }
        }

        public string GetEMail()
        {
            return Registration == null ? null : Registration["EMail"] as string;
        }

        public void SetEMail(string email, bool promptNeeded, bool required)
        {
            Tables["Registration"].Rows.Clear();
            Tables["Registration"].Rows.Add((object)email ?? DBNull.Value, promptNeeded, required);
        }

        public IList<Product> ToProducts()
        {
            return Rows("Product").Select(row => new Product(row["Name"] as string, row["Description"] as string,
                (bool)row["IsTrial"], row["ExpirationDate"] as DateTime?, (Product.ProductTypeEnum)(int)row["ProductType"])).ToList();
        }

        public void AddProducts(IList<Product> products)
        {
            foreach (Product product in products)
            {
                Tables["Product"].Rows.Add(product.Name, product.Description, product.IsTrial,
                    (object)product.ExpirationDate ?? DBNull.Value, (int)product.ProductType);
            }
        }

        public IList<Feature> ToFeatures()
        {
            return Rows("Feature").Select(row => new Feature(row["Name"] as string, row["ExpirationDate"] as DateTime?,
                (Feature.FeatureTypeEnum)(int)row["FeatureType"])).ToList();
        }

        public void AddFeatures(IList<Feature> features)
        {
            foreach (Feature feature in features)
            {
                Tables["Feature"].Rows.Add(feature.Name, (object)feature.ExpirationDate ?? DBNull.Value, (int)feature.FeatureType);
            }
        }

        public IList<Branding> ToBrandings()
        {
            return Rows("Branding").Select(row =>
            {
                Branding branding = new Branding();
                branding.Name = row["Name"] as string;
                branding.SetFrame((int)row["FrameLeft"], (int)row["FrameTop"], (int)row["FrameRight"], (int)row["FrameBottom"],
                    Color.FromArgb((int)row["FrameColor"]));
                branding.SetLogo(row["Logo"] as byte[], (Branding.ImageType)(int)row["LogoType"],
                    (BrandingCornerLocation)(int)row["LogoLocation"], (int)row["LogoScaleValue"], (int)row["LogoPadding"]);
                return branding;
            }).ToList();
        }

        public void AddBrandings(IList<Branding> brandings)
        {
            foreach (Branding branding in brandings)
            {
                DataRow row = Tables["Branding"].NewRow();
                row["Name"] = branding.Name;
                row["FrameLeft"] = branding.FrameLeft;
                row["FrameTop"] = branding.FrameTop;
                row["FrameRight"] = branding.FrameRight;
                row["FrameBottom"] = branding.FrameBottom;
                row["FrameColor"] = branding.FrameColor.ToArgb();
                row["Logo"] = (object)branding.LogoBytes ?? DBNull.Value;
                row["LogoType"] = (int)branding.LogoType;
                row["LogoLocation"] = (int)branding.LogoLocation;
                row["LogoScaleValue"] = branding.LogoScaleValue;
                row["LogoPadding"] = branding.LogoPadding;
                Tables["Branding"].Rows.Add(row);
            }
        }

        /// <summary>
        /// Checking a signature needs the product's key, which this build does not have: no
        /// licence verifies.
        /// </summary>
        public bool VerifySign(string key)
        {
            return false;
        }

        public void Sign(string key)
        {
            throw new NotSupportedException("The licence signing key is not in this build");
        }
    }
}
