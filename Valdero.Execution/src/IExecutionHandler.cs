/*
 * Contract a handler implements for one work model. It names the model, supplies the executor type
 * and the assemblies that model depends on, and builds or wraps the executable instance for a
 * submitted work unit.
 */
using System;
using System.Collections.Generic;
using Valdero.Entity;
using System.Reflection;

namespace Valdero.Execution
{
    public interface IExecutionHandler :  IServiceNameAware
    {
        string Model
        {
            get;
        }
         //工作单元对应的执行器类型
        Type ProvideExecutorType();

         //根据工作模式提供依赖程序集
        IList<Assembly> GetModelDependantAssemblies();

        //根据工作单元提供执行实例
        object ProvideExecutableInstance(WorkUnitSubmissionInfo submissionInfo);

        /// <summary>
        /// 根据各工作模式的需要,包装工作单元执行程序的实例
        /// </summary>
        /// <param name="submissionInfo"></param>
        /// <returns></returns>
        byte[] WrapUnitInstance(WorkUnitSubmissionInfo submissionInfo);
    }
}
