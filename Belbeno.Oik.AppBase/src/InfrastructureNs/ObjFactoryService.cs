/*
 * Keeps a registry of object factories keyed by VarKey and builds objects through them.
 * RegisterFactory creates a nested Factory and stores it in a dictionary for lookup and in a list
 * that GetFactories returns in registration order. CreateFactoryDef makes one that is neither
 * stored nor reached by FindFactory or ClearCache. Each factory runs its fill action once, lazily,
 * into a Conf on first use, and ClearCache drops those Confs so the next MakeObject runs the fill
 * action again.
 */
using AppBaseNs.Interfaces;
using Caliburn.Micro;
using Belbeno.Oik.Utils;

namespace AppBaseNs.InfrastructureNs;

public class ObjFactoryService<TBase> : IObjFactoryService<TBase>
    where TBase : class
{
    private readonly Dictionary<VarKey, IObjFactory<TBase>> _factories;
    private readonly List<IObjFactory<TBase>> _sortedFactories;

    public ObjFactoryService()
    {
        _factories = new Dictionary<VarKey, IObjFactory<TBase>>();
        _sortedFactories = new List<IObjFactory<TBase>>();
    }
    
    public IObjFactoryDef<TBase> RegisterFactory(VarKey factoryId, string? factoryName)
    {
        return RegisterFactory<TBase>(factoryId, factoryName);
    }

    public IObjFactoryDef<T> RegisterFactory<T>(VarKey factoryId, string? factoryName) where T : class, TBase
    {
        var fct = new Factory<T>(this) { FactoryId = factoryId, FactoryName = factoryName, };
        // Dictionary.Add throws on a duplicate id before the list is touched, so both collections
        // stay in step.
        _factories.Add(factoryId, fct);
        _sortedFactories.Add(fct);
        return fct;
    }

    public IObjFactoryDef<TBase> CreateFactoryDef()
    {
        return CreateFactoryDef<TBase>();
    }

    public IObjFactoryDef<T> CreateFactoryDef<T>() where T : class, TBase
    {
        return new Factory<T>(this);
    }

    public IEnumerable<IObjFactory<TBase>> GetFactories()
    {
        return _sortedFactories;
    }

    public IObjFactory<TBase>? FindFactory(VarKey factoryId)
    {
        // A null key returns null instead of being looked up.
        if (VarKey.IsNull(factoryId))
        {
            return null;
        }
        
        if(!_factories.TryGetValue(factoryId, out var alg))
        {
            return null;
        }

        return alg;
    }

    public void ClearCache()
    {
        _factories.Values.ForEach(it => it.ClearCache());
    }

    private class Factory<T> : IObjFactory<T>, IObjFactoryDef<T> where T : class, TBase
    {
        private readonly ObjFactoryService<TBase> _owner;
        
        private Action<IObjFactoryConf<T>>? _confFillAction;
        private Conf<T>? _conf;
        
        public VarKey FactoryId { get; set;  }
        public string? FactoryName { get; set;  }

        public Factory(ObjFactoryService<TBase> owner)
        {
            _owner = owner;
        }

        IObjFactory<T> IObjFactoryDef<T>.AsFactory()
        {
            return this;
        }

        public IObjFactoryDef<T> SetConf(Action<IObjFactoryConf<T>> fillAction)
        {
            // Only stored here; if a Conf was already built, the new action takes effect only
            // after ClearCache.
            _confFillAction = fillAction;
            return this;
        }

        private Conf<T> GetConf()
        {
            if (_conf == null)
            {
                _conf = new Conf<T>();
                _confFillAction?.Invoke(_conf);
            }

            return _conf;
        }

        object IObjFactory.MakeObject()
        {
            return MakeObjectImpl()!;
        }

        T IObjFactory<T>.MakeObject()
        {
            return MakeObjectImpl()!;
        }

        /// <summary>
        /// Throws when the built object is not a TResult, rather than returning a default.
        /// </summary>
        TResult IObjFactory.MakeObject<TResult>()
        {
            if (MakeObjectImpl() is not TResult result)
            {
                throw new SystemException("ERROR");
            }
            return result;
        }

        /// <summary>
        /// Tries the creator delegate first, then IoC with the configured type and key, then IoC
        /// with T itself. A null result, or an instance that is not a T, falls through to the next
        /// step, and if every step fails a SystemException is thrown. The object then gets its
        /// IFactoryCustomizable callback before the configured processor runs.
        /// </summary>
        private T MakeObjectImpl()
        {
            var conf = GetConf();

            var obj = conf.CreateObject?.Invoke();
            if (obj is null && conf.IocType != null)
            {
                obj = IoC.GetInstance(conf.IocType, conf.IocKey) as T;
            }
            if (obj is null)
            {
                obj = IoC.GetInstance(typeof(T), null) as T;
            }
            if (obj is null)
            {
                throw new SystemException("ERROR");
            }

            if (obj is IFactoryCustomizable custom)
            {
                custom.CustomizeByFactory(this);
            }
            
            conf.ProcessObject?.Invoke(obj);

            return obj;
        }

        public void ClearCache()
        {
            _conf = null;
        }
    }

    /// <summary>
    /// Collects the creation settings that a fill action writes; the setters return this for
    /// chaining, and a SetCreator delegate is tried before any IoC type.
    /// </summary>
    private class Conf<T> : IObjFactoryConf<T> where T : class, TBase
    {
        public Func<T>? CreateObject { get;  private set; }
        public Action<T>? ProcessObject { get; private set; }
        public Type? IocType { get; private set; }
        public string? IocKey { get; private set; }

        public IObjFactoryConf<T> SetCreator(Func<T> func)
        {
            CreateObject = func;
            return this;
        }

        public IObjFactoryConf<T> SetCreatorByIoC()
        {
            IocType = typeof(T);
            IocKey = null;
            return this;
        }

        public IObjFactoryConf<T> SetCreatorByIoC<TIocType>() where TIocType : T
        {
            IocType = typeof(TIocType);
            IocKey = null;
            return this;
        }

        public IObjFactoryConf<T> SetCreatorByIoC(Type iocType, string? key = null)
        {
            IocType = iocType;
            IocKey = key;
            return this;
        }

        public IObjFactoryConf<T> SetProcessor(Action<T> action)
        {
            ProcessObject = action;
            return this;
        }
    }
}
