/*
 * An attribute that carries an Android SDK version number, set at construction and read through
 * SdkVersion; it adds no behaviour of its own.
 */
using System;

namespace DORVIREN.MINDAMobile.Android
{
    public class SupportedInSdkVersionAttribute : Attribute
    {
        public int SdkVersion
        {
            get;
        }

        public SupportedInSdkVersionAttribute(int sdkVersion)
        {
            this.SdkVersion = sdkVersion;
        }
    }
}
