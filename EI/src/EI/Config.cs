namespace EI
{
    /// <summary>
    /// Compenent model：系统将以stk的方式组合部件。
    /// Production是生产层体系结构。组件冲突既是版本冲突，包括业务组件冲突，连接引脚冲突，以及文件覆盖冲突。
    /// Customization用于参数修改和组件增减，不能修改路径配置。修改组件配置或增加组件配置，可能造成组件组合冲突，即版本冲突。
    /// User是用户参数使用层，不能修改和增减组件。
    /// 某层配置中如果存在CheckSum值，则视为系统层；不存在则为用户层。
    /// MiddleWareType中间件类型：unkown还未定；DCDS DCoM/DataSet/COM+/MTS；IMTOP 高可靠；Tuxedo TUXEDO
    /// </summary>
    public enum LayerType
    {
        LAYER_DEFAULT = 0,
        /// <summary>
        /// Later layers override earlier ones; only User may not add or remove components.
        /// </summary>
        Production = 1,
        Customization = 2,
        User = 3
    }

    public enum MiddleWareType
    {
        /// <summary>
        /// Zero is the default when no middleware type is configured.
        /// </summary>
        Unkown = 0,
        Tuxedo = 1,
        DCDS = 2,
        IMTOP = 3
    }
}
