/*
 * 占位实现（stand-in）：加密的升级服务器地址不在此解密。按项目所有者的规定，这里不写可用的解密器，
 * Decode 总是抛出异常，FrmUpdate_Load 记录该错误并退出升级程序。请在 UpdateList.xml 中使用 http 开头的地址。
 */
using System;

namespace AutoUpdater
{
    public static class DESUtil
    {
        public static string Decode(string data)
        {
            throw new NotSupportedException("升级服务器地址不是http地址，本版本不提供解密（DESUtil为占位实现）");
        }
    }
}
