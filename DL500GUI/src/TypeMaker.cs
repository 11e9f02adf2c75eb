/*
 * Emits enum types at run time from an XML description. The constructor creates an in-memory
 * dynamic assembly and module, then pulls enum definitions one by one from XmlTypeParser and
 * builds each as a public Int32-based enum. GetDefType later looks those types up by name in the
 * same module.
 */
using System;

using System.Reflection;
using System.Reflection.Emit;

namespace DL500GUI
{
    class TypeMaker
    {
        XmlTypeParser mTypeParser;

        AppDomain currentDomain;
        AssemblyName mAssemblyName;
        AssemblyBuilder mAssemblyBuilder;
        ModuleBuilder mModuleBuilder;

        public TypeMaker(String filePath)
        {
            currentDomain = AppDomain.CurrentDomain;
            mAssemblyName = new AssemblyName();
            mAssemblyName.Name = "TempAssembly";
            // Run access: the assembly exists only in memory and can't be saved.
            mAssemblyBuilder = currentDomain.DefineDynamicAssembly(mAssemblyName, AssemblyBuilderAccess.Run);
            mModuleBuilder = mAssemblyBuilder.DefineDynamicModule("TempModule");

            mTypeParser = new XmlTypeParser(filePath);
            BuildEnumTypes();
        }

        void BuildEnumTypes()
        {
            String EnumName;
            String[] list;
            Int32[] indexes;
            while (mTypeParser.GetNextEnumType(out EnumName, out list, out indexes))
            {
                CreateEnumType(EnumName, list, indexes);
            }
            
        }

        /// <summary>
        /// sList and iIndex are paired by position, so iIndex needs at least as many entries as
        /// sList. Example: names {"Low","High"} with values {0,5} give Low = 0 and High = 5. A null
        /// array skips the enum entirely.
        /// </summary>
        public void CreateEnumType(String sEnumName, String[] sList, Int32[] iIndex)
        {
            if (sList == null || iIndex == null)
                return ;

            //Define Enum
            EnumBuilder MyEnum = mModuleBuilder.DefineEnum(sEnumName, TypeAttributes.Public, typeof(Int32));
            Int32 i = 0;
            foreach (String element in sList)
            {
                MyEnum.DefineLiteral(element, iIndex[i]);
                i++;
            }

            //Create Type
            MyEnum.CreateType();
        }

        /// <summary>
        /// An empty name gives null, and so does a name not defined in the module, via
        /// Module.GetType.
        /// </summary>
        public Type GetDefType(String sTypeName)
        {
            if (sTypeName.Length == 0)
                return null;
            return mModuleBuilder.GetType(sTypeName);
        }
    }
}
