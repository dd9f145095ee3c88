/*
 * Declares one contract method whose Boolean argument defaults to false when omitted.
 */
using System;

namespace briredor.BLL.NetService
{
    public interface ILoginOut
    {
        void LoginOut(Boolean accler = false);
    }
}
