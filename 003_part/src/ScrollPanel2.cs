using System;
using System.Windows.Forms;
using System.Drawing;

    /// <summary>
    /// Pannello contenente una scrollbar opportunamente gestita per facilitare laccesso ai singoli elementi interni
    /// </summary>
    internal sealed class ScrollPanel2 : Panel, IControlElement
    {
        #region CONSTRUCTORS

        /// <summary>
        /// Static constructor ridefinito per garantire stabilita di esecuzzione in ambito multi-thread
        /// </summary>
        static ScrollPanel2()
        {
            // inizializza variabile di sincronizzazione
            syncLock = new CriticalLock();
            // crea la struttura per la memorizzazione e indicizzazione delle istanze
            instances = new ScrollPanel2[1024];
            // pulisce la struttura delle istanze
            for(int i = 0; i < instances.Length; i++)
                instances[i] = null;
        }

        /// <summary>
        /// Crea ed aggiunge il pannello da istanziare allinterno della pagina
        /// </summary>
        internal static ScrollPanel2 CreateDefault(IControlElement window, Point location, int height)
            { return ScrollPanel2.Create(window, location, height, 0, 0, 1, 10, 0, true, true, true, false, true, 5); }

        /// <summary>
        /// Crea ed aggiunge il pannello da istanziare allinterno della pagina
        /// </summary>
        internal static ScrollPanel2 CreateWithRange(IControlElement window, Point location, int height, int minimum_value, int maximum_value, int small_step, int large_step, int scroll_value)
            { return ScrollPanel2.Create(window, location, height, minimum_value, maximum_value, small_step, large_step, scroll_value, true, true, true, false, true, 5); }

        /// <summary>
        /// Crea ed aggiunge il pannello da istanziare allinterno della pagina
        /// </summary>
        internal static ScrollPanel2 CreateWithAdd(IControlElement window, Point location, int height, int minimum_value, int maximum_value, int small_step, int large_step, int scroll_value, bool enable)
            { return ScrollPanel2.Create(window, location, height, minimum_value, maximum_value, small_step, large_step, scroll_value, enable, true, true, false, true, 5); }

        /// <summary>
        /// Crea ed aggiunge il pannello da istanziare allinterno della pagina
        /// </summary>
        internal static ScrollPanel2 CreateWithAnd(IControlElement window, Point location, int height, int minimum_value, int maximum_value, int small_step, int large_step, int scroll_value, bool enable, bool visible)
            { return ScrollPanel2.Create(window, location, height, minimum_value, maximum_value, small_step, large_step, scroll_value, enable, visible, true, false, true, 5); }

        /// <summary>
        /// Crea ed aggiunge il pannello da istanziare allinterno della pagina
        /// </summary>
        internal static ScrollPanel2 CreateWithFlagA(IControlElement window, Point location, int height, int minimum_value, int maximum_value, int small_step, int large_step, int scroll_value, bool enable, bool visible, bool activate_on_click)
            { return ScrollPanel2.Create(window, location, height, minimum_value, maximum_value, small_step, large_step, scroll_value, enable, visible, activate_on_click, false, true, 5); }

        /// <summary>
        /// Crea ed aggiunge il pannello da istanziare allinterno della pagina
        /// </summary>
        internal static ScrollPanel2 CreateWithFlagsAB(IControlElement window, Point location, int height, int minimum_value, int maximum_value, int small_step, int large_step, int scroll_value, bool enable, bool visible, bool activate_on_click, bool accept_right_click)
            { return ScrollPanel2.Create(window, location, height, minimum_value, maximum_value, small_step, large_step, scroll_value, enable, visible, activate_on_click, accept_right_click, true, 5); }

        /// <summary>
        /// Crea ed aggiunge il pannello da istanziare allinterno della pagina
        /// </summary>
        internal static ScrollPanel2 CreateWithFlagsABC(IControlElement window, Point location, int height, int minimum_value, int maximum_value, int small_step, int large_step, int scroll_value, bool enable, bool visible, bool activate_on_click, bool accept_right_click, bool color_effect)
            { return ScrollPanel2.Create(window, location, height, minimum_value, maximum_value, small_step, large_step, scroll_value, enable, visible, activate_on_click, accept_right_click, color_effect, 5); }

        /// <summary>
        /// Crea ed aggiunge il pannello da istanziare allinterno della pagina
        /// </summary>
        internal static ScrollPanel2 Create(IControlElement window, Point location, int height, int minimum_value, int maximum_value, int small_step, int large_step, int scroll_value, bool enable, bool visible, bool activate_on_click, bool accept_right_click, bool color_effect, int repeat_time)
        {
            ScrollPanel2 @this = null;

            if(window == null)
                throw new InvalidArgumentException();

            @this = new ScrollPanel2(location, height, minimum_value, maximum_value, small_step, large_step, scroll_value, enable, visible, activate_on_click, accept_right_click, color_effect, repeat_time);

                window.SetParent(@this);

            return @this;
        }

        /// <summary>
        /// Costruttore
        /// </summary>
        internal ScrollPanel2(Point location, int height, int minimum_value, int maximum_value, int small_step, int large_step, int scroll_value, bool enable, bool visible, bool activate_on_click, bool accept_right_click, bool color_effect, int repeat_time)
        {
            // controlla gli argomenti
            if(height < 1)
                throw new InvalidArgumentException();
            // The position must lie within the range, and large_step must be at least 1 because it
            // is used as a divisor in the step formula.
            if(minimum_value > maximum_value)
                throw new InvalidArgumentException();
            if(scroll_value < minimum_value || scroll_value > maximum_value)
                throw new InvalidArgumentException();
            if(small_step < 0)
                throw new InvalidArgumentException();
            if(large_step < 1)
                throw new InvalidArgumentException();
            // repeat_time is also a divisor and must be at least 1.
            if(repeat_time < 1)
                throw new InvalidArgumentException();

            // sospende il layout
            this.Show();
            // imposta la larghezza standard
            this.SetLeft(AppEnvironment.VerticalScrollWidth);
            // inizializza le caratteristiche del pannello
            base.SetStyle(ControlStyles.Selectable, true);
            // permette il focus-input da tastiera del controllo
            base.TabStop = true;
            // inizializza costanti
            this.repeatTime = repeat_time;
            this.largeStep = large_step;
            this.smallStep = small_step;
            // inizializza le variabili
            this.minimum = 0;
            // Both bounds start at 0 so that SetMaximum followed by SetMinimum works for any valid
            // range. A negative maximum first collapses the range to that value, and the minimum
            // then lowers it. Setting the position must come after both bounds exist.
            this.maximum = 0;
            // crea, inizializza e aggiunge la scrollbar
            this.scrollBar = CachedScrollBar.Create(this, true, true, color_effect);
            // The scroll bar is added while initializing is still true, because OnControlAdded
            // accepts no child afterwards.
            this.scrollBar.SetLocation(new Point(0, 0));
            // inizializza lo stile tramite le variabili
            this.scrollBar.SetTop(this.Height());
                // Deactivate and SetTop run on the scroll bar before the panel's range is applied.
                this.scrollBar.Deactivate();
            this.scrollBar.SizeChanged += new EventHandler(this.OnScrollBarSizeChanged); 
            // inizializza le variabili interne a partire dalle variabili esterne
            this.scrollBar.SetMinorStep(small_step);
            // inizializza le variabili del controllo
            SetMaximum(maximum_value);
            // SetMinimum must follow SetMaximum. If the order were reversed, a positive minimum
            // would be above the current maximum of 0 and would collapse the range.
            SetMinimum(minimum_value);
            SetScrollPosition(scroll_value);
            // aggiorna lo stile
            if(this.maximum == this.minimum)
                this.scrollBar.EndDrag();
            else
                this.scrollBar.BeginDrag();
            // posizione
            this.SetLocation(location);
            // dimensionamento
            this.SetTop(height);
            // abilitazione
            this.SetVisible(enable);
            // visibilita
            this.SetEnabled(visible);
            // attivazione al click
            this.activateOnClick = activate_on_click;
            // accettazione del click destro
            this.acceptRightClick = accept_right_click;
            // riprende il layout
            this.Arrange();
            // aggiungiti alla lista
            ScrollPanel2.Register(this);
            // imposta il campo private
            this.initializing = false;
        }

        /// <summary>
        /// Aggiunge l'istanza alla lista degli oggetti del tipo
        /// </summary>
        private static void Register(ScrollPanel2 @this)
        {
            // indici
            int sync_index = 0;
            // dati temporanei
            ScrollPanel2[] tmp_outer = null;

            // controllo argomenti
            if(@this == null)
                throw new InvalidArgumentException();

            // gestione del blocco / errori
            try
            {
                // acquisisce il lock
                do
                    ScrollPanel2.syncLock.TryEnter(ref sync_index);
                while(sync_index == 0);

                // verifica che l'istanza non sia gia presente
                for(int i = 0; i < ScrollPanel2.instances.Length; i++)
                    if(ScrollPanel2.instances[i] == @this)
                        throw new InvalidStateException();

                // cerca il primo slot disponibile
                for(int i = 0; i < ScrollPanel2.instances.Length; i++)
                    if(ScrollPanel2.instances[i] == null)
                    {
                        // imposta la reference
                        ScrollPanel2.instances[i] = @this;
                        // rimove il lock
                        ScrollPanel2.syncLock.Exit(sync_index);
                        // The lock must be released here because this path returns before the exit
                        // at the end of the try block.
                        return;
                    }

                // alloca lo spazio necessario
                tmp_outer = ScrollPanel2.instances;
                // The list is full, so it grows by another 1024 slots; the old entries are copied
                // to the same indexes and the new panel takes the first new slot, index equal to
                // the old length.
                ScrollPanel2.instances = new ScrollPanel2[tmp_outer.Length + 1024];
                // copia e azzera lo stack precedente
                for(int i = 0; i < tmp_outer.Length; i++)
                {
                    ScrollPanel2.instances[i] = tmp_outer[i];
                    // Old slots are cleared so the discarded array keeps no references to panels.
                    tmp_outer[i] = null;
                }
                // imposta la reference
                ScrollPanel2.instances[tmp_outer.Length] = @this;
                // azzera le reference extra
                for(int i = tmp_outer.Length + 1; i < ScrollPanel2.instances.Length; i++)
                    ScrollPanel2.instances[i] = null;
                tmp_outer = null;

                // rimove il lock
                ScrollPanel2.syncLock.Exit(sync_index);
            }
            catch(Exception)
            {
                // controllo di stabilit
                if(sync_index != 0)
                    ScrollPanel2.syncLock.Exit(sync_index);
            }
        }

        #endregion

        #region IMPLEMENTATIONS

        public new Point Location()
            { return base.Location; }

        public Size ElementSize()
            { return this.Size; }

        public void SetLocation(Point location)
            { base.Location = location; }

        public void SetSize(Size size)
        {
            // controlla dimensioni
            if(size.Width != this.Width() || size.Height != this.Height())
            {
                // sopende il layout
                this.Show();
                    // aggiorna le dimensioni
                    this.SetLeft(size.Width);
                    this.SetTop(size.Height);
                // riprende il layout
                this.Arrange();
            }
        }

        public void SetLeft(int width)
        {
            // controlla parametri
            if(width < 1)
                throw new InvalidArgumentException();
            // imposta las larghezza
            base.Width = width;
        }

        public void SetTop(int height)
        {
            // controlla parametri
            if(height < 1)
                throw new InvalidArgumentException();
            // imposta l'altezza
            base.Height = height;
        }

        public new int Width()
            { return base.Width; }

        public new int Height()
            { return base.Height; }

        public bool IsPressed()
            { return this.displayed; }

        public void Deactivate()
        {
            // The displayed flag guards against setting Visible again when it is already in the
            // requested state.
            if(!this.displayed)
            {
                this.displayed = true;
                this.Visible = true;
            }
        }

        public void Reset()
        {
            if(this.displayed)
            {
                this.displayed = false;
                this.Visible = false;
            }
        }

        public void Activate()
        {
            if(!this.displayed)
                this.Deactivate();
            else
                this.Reset();
        }

        public void SetEnabled(bool display)
        {
            if(display)
                this.Deactivate();
            else
                this.Reset();
        }

        public bool IsEnabled()
            { return this.Enabled; }

        public bool IsActive()
            { return this.Visible; }

        public bool IsDragging()
            { return this.enabled; }

        public void BeginDrag()
        {
            // The enabled flag mirrors Enabled and is the value IsDragging returns.
            if(!this.enabled)
            {
                this.enabled = true;
                this.Enabled = true;
            }
        }

        public void EndDrag()
        {
            if(this.enabled)
            {
                this.enabled = false;
                this.Enabled = false;
            }
        }

        public void Collapse()
        {
            if(!this.enabled)
                this.BeginDrag();
            else
                this.EndDrag();
        }

        public void SetVisible(bool enable)
        {
            if(enable)
                this.BeginDrag();
            else
                this.EndDrag();
        }

        #endregion

        #region CUSTOM INTERFACE

        /// <summary>
        /// Imposta il valore del passo della scrollbar
        /// </summary>
        internal void SetStep(int value)
        {
            // cavalli di battaglia
            int length   = 0;
            int new_step = 0;

            if(value < 1)
                throw new InvalidArgumentException();
            // An unchanged value returns early, so the major step is not computed again.
            if(value == this.repeatTime)
                return;

            // aggiorna le variabili interne
            this.repeatTime = value;
            // aggiorna lo stile della scrollbar
            if(this.minimum >= 0)
            {
                // Same formula as in SetMaximum: range divided by largeStep, at least smallStep,
                // rounded up to a multiple of the new repeatTime.
                length   = (this.maximum - this.minimum) / this.largeStep;
                length   = length < this.smallStep ? this.smallStep : length;
                new_step = length / this.repeatTime;
                new_step = length - new_step * this.repeatTime > 0 ? new_step + 1 : new_step;
                new_step = new_step * this.repeatTime;
                this.scrollBar.SetMajorStep(new_step);
            }
            else if(this.maximum >= 0)
            {
                length   = (this.maximum + -this.minimum) / this.largeStep;
                length   = length < this.smallStep ? this.smallStep : length;
                new_step = length / this.repeatTime;
                new_step = length - new_step * this.repeatTime > 0 ? new_step + 1 : new_step;
                new_step = new_step * this.repeatTime;
                this.scrollBar.SetMajorStep(new_step);
            }
            else
            {
                length   = (this.maximum - this.minimum) / this.largeStep;
                length   = length < this.smallStep ? this.smallStep : length;
                new_step = length / this.repeatTime;
                new_step = length - new_step * this.repeatTime > 0 ? new_step + 1 : new_step;
                new_step = new_step * this.repeatTime;
                this.scrollBar.SetMajorStep(new_step);
            }
        }

        /// <summary>
        /// Imposta il valore massimo della scrollbar
        /// </summary>
        internal void SetMaximum(int value)
        {
            // cavalli di battaglia
            int length   = 0;
            // Each branch below maps the range onto the scroll bar, whose logical values start at
            // 0. Example: minimum -5, maximum 20 gives a scroll bar maximum of 25. With largeStep
            // 10, smallStep 1 and repeatTime 5, length is 25 / 10 = 2, which is at least
            // smallStep, and it is rounded up to the next multiple of repeatTime, so the major
            // step is 5.
            int new_step = 0;

            if(value >= this.minimum)
            {
                // controlla se il valore e uguale
                if(this.maximum == value)
                {
                    // gestisce lo stile
                    if(this.maximum == this.minimum)
                        this.scrollBar.EndDrag();
                    else
                        this.scrollBar.BeginDrag();
                    return;
                }
                // aggiorna la variabile interna
                this.maximum = value;
                // aggiorna lo stile della scrollbar
                if(this.minimum >= 0)
                {
                    this.scrollBar.SetMaximum(this.maximum - this.minimum, false);
                    length   = (this.maximum - this.minimum) / this.largeStep;
                    length   = length < this.smallStep ? this.smallStep : length;
                    new_step = length / this.repeatTime;
                    // Rounds up: when length is not an exact multiple of repeatTime, one more
                    // multiple is added. With length 12 and repeatTime 5, 12 / 5 = 2 leaves 2, so
                    // the step becomes 3 * 5 = 15.
                    new_step = length - new_step * this.repeatTime > 0 ? new_step + 1 : new_step;
                    new_step = new_step * this.repeatTime;
                    this.scrollBar.SetMajorStep(new_step);
                }
                else if(this.maximum >= 0)
                {
                    this.scrollBar.SetMaximum(this.maximum + -this.minimum, false);
                    length   = (this.maximum + -this.minimum) / this.largeStep;
                    length   = length < this.smallStep ? this.smallStep : length;
                    new_step = length / this.repeatTime;
                    new_step = length - new_step * this.repeatTime > 0 ? new_step + 1 : new_step;
                    new_step = new_step * this.repeatTime;
                    this.scrollBar.SetMajorStep(new_step);
                }
                else
                {
                    // When both bounds are negative, the scroll bar maximum is the range size.
                    // Example: minimum -10, maximum -4 gives -4 - -10 = 6 as the scroll bar maximum.
                    // GetScrollPosition and SetScrollPosition use the same offset, so all three
                    // must change together.
                    this.scrollBar.SetMaximum(this.maximum - this.minimum, false);
                    length   = (this.maximum - this.minimum) / this.largeStep;
                    length   = length < this.smallStep ? this.smallStep : length;
                    new_step = length / this.repeatTime;
                    new_step = length - new_step * this.repeatTime > 0 ? new_step + 1 : new_step;
                    new_step = new_step * this.repeatTime;
                    this.scrollBar.SetMajorStep(new_step);
                }
                // gestisce lo stile
                if(this.maximum == this.minimum)
                    this.scrollBar.EndDrag();
                else
                    this.scrollBar.BeginDrag();
            }
            else
            {
                // aggiorna le variabili interne
                this.maximum = value;
                // A maximum below the current minimum collapses the range to that single value
                // instead of throwing.
                this.minimum = value;
                // verifica se il controllo interno e stato spostato
                if(this.scrollBar.GetMaximum() != 0)
                {
                    this.scrollBar.SetMaximum(0, false);
                    length   = 0;
                    // With an empty range the step is smallStep rounded up to a multiple of
                    // repeatTime. With smallStep 1 and repeatTime 5 it is 5, and with smallStep 0
                    // it is 0.
                    length   = length < this.smallStep ? this.smallStep : length;
                    new_step = length / this.repeatTime;
                    new_step = length - new_step * this.repeatTime > 0 ? new_step + 1 : new_step;
                    new_step = new_step * this.repeatTime;
                    this.scrollBar.SetMajorStep(new_step);
                }
                // disabilita il trigger degli events
                this.scrollBar.EndDrag();
            }
        }

        /// <summary>
        /// Imposta il valore minimo della scrollbar
        /// </summary>
        internal void SetMinimum(int value)
        {
            // cavalli di battaglia
            int length   = 0;
            int new_step = 0;

            if(value <= this.maximum)
            {
                // controlla se il valore e uguale
                if(this.minimum == value)
                {
                    // gestisce lo stile
                    if(this.maximum == this.minimum)
                        this.scrollBar.EndDrag();
                    else
                        this.scrollBar.BeginDrag();
                    return;
                }
                // aggiorna la variabile interna
                this.minimum = value;
                // aggiorna lo stile della scrollbar
                if(this.minimum >= 0)
                {
                    this.scrollBar.SetMaximum(this.maximum - this.minimum, false);
                    length   = (this.maximum - this.minimum) / this.largeStep;
                    length   = length < this.smallStep ? this.smallStep : length;
                    new_step = length / this.repeatTime;
                    new_step = length - new_step * this.repeatTime > 0 ? new_step + 1 : new_step;
                    new_step = new_step * this.repeatTime;
                    this.scrollBar.SetMajorStep(new_step);
                }
                else if(this.maximum >= 0)
                {
                    this.scrollBar.SetMaximum(this.maximum + -this.minimum, false);
                    length   = (this.maximum + -this.minimum) / this.largeStep;
                    length   = length < this.smallStep ? this.smallStep : length;
                    new_step = length / this.repeatTime;
                    new_step = length - new_step * this.repeatTime > 0 ? new_step + 1 : new_step;
                    new_step = new_step * this.repeatTime;
                    this.scrollBar.SetMajorStep(new_step);
                }
                else
                {
                    this.scrollBar.SetMaximum(this.maximum - this.minimum, false);
                    length   = (this.maximum - this.minimum) / this.largeStep;
                    length   = length < this.smallStep ? this.smallStep : length;
                    new_step = length / this.repeatTime;
                    new_step = length - new_step * this.repeatTime > 0 ? new_step + 1 : new_step;
                    new_step = new_step * this.repeatTime;
                    this.scrollBar.SetMajorStep(new_step);
                }
                // gestisce lo stile
                if(this.maximum == this.minimum)
                    this.scrollBar.EndDrag();
                else
                    this.scrollBar.BeginDrag();
            }
            else
            {
                // aggiorna le variabili interne
                this.maximum = value;
                // A minimum above the current maximum collapses the range to that single value, as
                // SetMaximum does.
                this.minimum = value;
                // verifica se il controllo interno e stato spostato
                if(this.scrollBar.GetMaximum() != 0)
                {
                    this.scrollBar.SetMaximum(0, false);
                    length   = 0;
                    length   = length < this.smallStep ? this.smallStep : length;
                    new_step = length / this.repeatTime;
                    new_step = length - new_step * this.repeatTime > 0 ? new_step + 1 : new_step;
                    new_step = new_step * this.repeatTime;
                    this.scrollBar.SetMajorStep(new_step);
                }
                // disabilita il trigger degli events
                this.scrollBar.EndDrag();
            }
        }

        /// <summary>
        /// Restituisce il valore massimo corrente della scrollbar
        /// </summary>
        internal int GetMaximum()
            { return this.maximum; }

        /// <summary>
        /// Restituisce il valore minimo corrente della scrollbar
        /// </summary>
        internal int GetMinimum()
            { return this.minimum; }

        /// <summary>
        /// Restituisce la posizione corrente della scrollbar
        /// </summary>
        internal int GetScrollPosition()
        {
            // Turns the scroll bar's zero-based value back into the panel's range, using the same
            // offset for each sign case as SetMaximum and SetMinimum.
            if(this.minimum >= 0)
                return this.scrollBar.GetLogicalValue() + this.minimum;
            else if(this.maximum >= 0)
                return this.scrollBar.GetLogicalValue() - -this.minimum;
            else
                return this.scrollBar.GetLogicalValue() + this.minimum;
        }

        /// <summary>
        /// Imposta la posizione corrente della scrollbar
        /// </summary>
        internal void SetScrollPosition(int value)
        {
            // Values outside the range are clamped to its ends rather than rejected. ScrollTo is
            // called only when the value actually differs, which avoids scrolling again to the
            // value already shown.
            if(value < this.minimum)
            {
                if(this.scrollBar.GetLogicalValue() != 0)
                    this.scrollBar.ScrollTo(0);
            }
            else if(value > this.maximum)
            {
                if(this.minimum >= 0)
                {
                    if(this.scrollBar.GetLogicalValue() != this.maximum - this.minimum)
                        this.scrollBar.ScrollTo(this.maximum - this.minimum);
                }
                else if(this.maximum >= 0)
                {
                    if(this.scrollBar.GetLogicalValue() != this.maximum + -this.minimum)
                        this.scrollBar.ScrollTo(this.maximum + -this.minimum);
                }
                else
                {
                    if(this.scrollBar.GetLogicalValue() != this.maximum - this.minimum)
                        this.scrollBar.ScrollTo(this.maximum - this.minimum);
                }
            }   
            else
            {
                if(this.minimum >= 0)
                {
                    if(this.scrollBar.GetLogicalValue() != value - this.minimum)
                        this.scrollBar.ScrollTo(value - this.minimum);
            }
                else if(this.maximum >= 0)
                {
                    if(this.scrollBar.GetLogicalValue() != value + -this.minimum)
                        this.scrollBar.ScrollTo(value + -this.minimum);
        }
                else
                {
                    if(this.scrollBar.GetLogicalValue() != value - this.minimum)
                        this.scrollBar.ScrollTo(value - this.minimum);
                }             
        }
        }

        /// <summary>
        /// Vero se la scrollbar e in scrolling
        /// </summary>
        internal bool IsScrollActive()
            { return this.scrollBar.IsPressed2(); }

        /// <summary>
        /// Aggiungi callback per la variazione della scrollbar
        /// </summary>
        internal void AddScrollListener(ScrollEventCallback value)
            { this.scrollBar.Scroll += new ScrollEventHandler(value); }

        /// <summary>
        /// Rimuovi callback per la variazione della scrollbar
        /// </summary>
        internal void RemoveScrollListener(ScrollEventCallback value)
            { this.scrollBar.Scroll -= new ScrollEventHandler(value); }  

        #endregion
            
        #region EVENTS

        /// <summary>
        /// The panel follows the scroll bar's height. That feeds back into OnSizeChanged, which
        /// stops once the sizes are equal.
        /// </summary>
        private void OnScrollBarSizeChanged(object sender, EventArgs e)
        {
            // controlla se la barra deve essere autoresized
            if(this.Height() != this.scrollBar.Height())
                this.SetTop(this.scrollBar.Height());
        }   

        /// <summary>
        /// Children can be added only while the constructor is running. The checks below also
        /// require the child's layout depth to match this panel's, or to exceed it by one for a
        /// displayable that can render.
        /// </summary>
        protected sealed override void OnControlAdded(ControlEventArgs e)
        {
            // chiama il metodo base del Portal
            base.OnControlAdded(e);
            
            // controlli argomenti differiti
            if(!this.initializing)
                throw new InvalidStateException();

            // verifica se i controlli aggiunti sono quelli consentiti
            if(this.layoutDepth != ((IControlElement)e.Control).GetKind() && !(e.Control is IDisplayable))
                throw new InvalidStateException();
            if(this.layoutDepth != ((IControlElement)e.Control).GetKind() - 1 && e.Control is IDisplayable && ((IDisplayable)e.Control).CanRender())
                throw new InvalidStateException();
            if(this.layoutDepth != ((IControlElement)e.Control).GetKind() && e.Control is IDisplayable && !((IDisplayable)e.Control).CanRender())
                throw new InvalidStateException();
        }   

        /// <summary>
        /// Only the internal scroll bar may be removed. Removing any other child throws.
        /// </summary>
        protected sealed override void OnControlRemoved(ControlEventArgs e)
        {
            // chiama il metodo base del Portal
            base.OnControlRemoved(e);

            // controlla se la callback e chiamata per rimuovere i controlli non privati
            if(e.Control != null && e.Control != this.scrollBar)
                throw new InvalidStateException();
        }   

        /// <summary>
        /// The width is always forced back to the standard vertical scroll width, and the scroll
        /// bar is resized to match. The null check covers size changes made before the scroll bar
        /// exists.
        /// </summary>
        protected sealed override void OnSizeChanged(EventArgs e)
        {
            // invoca il metodo base
            base.OnSizeChanged(e);

            // controlla la necessita del pannello a autosizing
            if(this.Width() != AppEnvironment.VerticalScrollWidth)
                this.SetLeft(AppEnvironment.VerticalScrollWidth);

            // redimensiona la scrollbar se necessario
            if(this.scrollBar != null && this.scrollBar.ElementSize() != this.ElementSize())
                this.scrollBar.SetSize(this.ElementSize());
        }   

        /// <summary>
        /// A copy is kept because OnClick may receive plain EventArgs without the button.
        /// </summary>
        protected sealed override void OnMouseDown(MouseEventArgs e)
        {
            // salva lultimo evento mouse generato
            this.lastMouse = new MouseEventArgs(e.Button, e.Clicks, e.X, e.Y, e.Delta);

            // invoca metodo base dellevento
            base.OnMouseDown(e);
        }   

        protected sealed override void OnMouseUp(MouseEventArgs e)
        {
            // invoca metodo base dellevento
            base.OnMouseUp(e);

            // salva lultimo evento mouse generato
            this.lastMouse = new MouseEventArgs(MouseButtons.Left, 1, -1, -1, 0);
        }   

        protected sealed override void OnClick(EventArgs e)
        {
            // cavalli di battaglia
            MouseEventArgs mouse = null;
            bool           focus = false;

            // ignora il click destro se non accettato
            if(!this.acceptRightClick)
            {
                // When right clicks are refused, the button comes from the event itself or else
                // from the last recorded press. A click with neither throws.
                if(e is MouseEventArgs)
                {
                    // mouse event
                    mouse = e as MouseEventArgs;
                    // verifica se lunico mouse event e il context menu
                    if(mouse.Button == MouseButtons.Right)
                        return;
                }
                else if(this.lastMouse.X >= 0 && this.lastMouse.Y >= 0)
                {
                    // recupera ultimo mouse event generato
                    if(this.lastMouse.Button == MouseButtons.Right)
                        return;
                }
                else
                    throw new InvalidStateException();
            }

            // instrada l'attivazione
            if(this.activateOnClick)
                CollapsiblePanel.RouteActivation(this, ref focus);

            base.OnClick(e);
        }

        protected sealed override void OnDoubleClick(EventArgs e)
        {
            // invoca il metodo base dellevento
            base.OnDoubleClick(e);
        }

        #endregion

        #region PRIVATES

        /// <summary>
        /// Counts nested suspensions. Only the outermost call suspends layout, and each call is
        /// passed on to the scroll bar.
        /// </summary>
        public new void Show()
        {
            // incrementa la variabile di stato
            this.layoutDepth++;
            // gestisce il suspend del layout
            if(this.layoutDepth == 1)
                base.SuspendLayout();
            // inoltra al figlio il comando
            if(this.scrollBar != null)
                this.scrollBar.Show();
        }

        /// <summary>
        /// Every Arrange must pair with an earlier Show. Going below zero throws, and only the
        /// outermost call resumes layout with a forced layout pass.
        /// </summary>
        public void Arrange()
        {
            // decrementa la variabile di stato
            this.layoutDepth--;
            // controlla i valori della variabile di stato
            if(this.layoutDepth < 0)
                throw new InvalidStateException();
            // inoltra al figlio il comando
            if(this.scrollBar != null)
                this.scrollBar.Arrange();
            // gestisce il resume del layout
            if(this.layoutDepth == 0)
                base.ResumeLayout(true);
        }

        public void Draw(Graphics graphics, Rectangle clip)
        {
        }

        /// <summary>
        /// Accepts only a CachedScrollBar, and only while there are no children yet. Its layout
        /// depth is raised with Show calls to match this panel's, plus one if it can render. A
        /// layer that is already deeper throws.
        /// </summary>
        public void SetParent(IControlElement layer)
        {
            int count = 0;
            int temp_count = 0;

            if(base.Controls.Count > 0)
                throw new InvalidStateException();
            if(layer == null)
                throw new InvalidStateException();
            if(!(layer is CachedScrollBar))
                throw new InvalidStateException();
            if(layer is IDisplayable)
                if(((IDisplayable)layer).CanRender())
                    temp_count = 1;
            if(this.layoutDepth + temp_count != layer.GetKind())
            {
                count = this.layoutDepth + temp_count - layer.GetKind();
                if(count > 0)
                    for(int i = 0; i < count; i++)
                        layer.Show();
                else
                    throw new InvalidStateException();
            }
            base.Controls.Add((Control)layer);
        }

        public void SetBackColor(Color color)
        {
        }

        public int GetKind()
            { return this.layoutDepth; }

        public bool IsLocked()
            { return false; }

        public bool IsReadOnly()
            { return false; }

        /// <summary>
        /// Counts nested waits. The first call saves the cursor and switches to the wait cursor,
        /// and WM_SETCURSOR is sent so WndProc applies it at once when a handle exists.
        /// </summary>
        public new void Update()
        {
            // incrementa la variabile di stato
            this.waitCount++;
            // imposta il cursore di attesa
            if(this.waitCount == 1)
            {
                this.savedCursor = this.currentCursor;
                this.currentCursor = AppEnvironment.WaitCursor;
                if(this.Handle != IntPtr.Zero)
                    NativeMethods.SendMessage(this.Handle, WmSetCursor, this.Handle, new IntPtr(1));
            }
            // inoltra al figlio il comando
            this.scrollBar.Update();
        }

        /// <summary>
        /// Must pair with Update. Going below zero throws. Only the last call restores the saved
        /// cursor.
        /// </summary>
        public void Repaint()
        {
            // decrementa la variabile di stato
            this.waitCount--;
            // controlla lo stato del decremento
            if(this.waitCount < 0)
                throw new InvalidStateException();
            // inoltra al figlio il comando
            this.scrollBar.Repaint();
            // ripristina se necessario il cursore
            if(this.waitCount == 0)
            {
                // restore cursor
                this.currentCursor = this.savedCursor;
                // send WmSetCursor
                if(this.Handle != IntPtr.Zero)
                    NativeMethods.SendMessage(this.Handle, WmSetCursor, this.Handle, new IntPtr(1));
            }
        }

        public Cursor GetCursor()
        {
            // During a wait this reports the cursor that will come back, not the wait cursor.
            if(AppEnvironment.WaitCursor == this.currentCursor)
                return this.savedCursor;
            else
                return this.currentCursor;
        }

        /// <summary>
        /// The wait cursor cannot be set directly. During a wait the new cursor is stored and
        /// applied when the wait ends.
        /// </summary>
        public void SetCursor(Cursor value)
        {
            // controlla argomenti
            if(value == null)
                throw new InvalidArgumentException();
            if(value == AppEnvironment.WaitCursor)
                throw new InvalidArgumentException();
            // gestisce lo stato
            if(this.currentCursor == AppEnvironment.WaitCursor)
                this.savedCursor = value;
            else
            {
                this.currentCursor = value;
                if(this.Handle != IntPtr.Zero)
                    NativeMethods.SendMessage(this.Handle, WmSetCursor, this.Handle, new IntPtr(1));
            }
        }

        public int GetLayer()
            { return this.waitCount; }

        /// <summary>
        /// On WM_SETCURSOR the Cursor property is synced to currentCursor before the default
        /// handling runs.
        /// </summary>
        protected sealed override void WndProc(ref Message msg)
        {
            switch(msg.Msg)
            {
                case WmSetCursor:
                    if(this.Cursor != this.currentCursor)
                        this.Cursor = this.currentCursor;
                    base.WndProc(ref msg);
                    return;
                default:
                    base.WndProc(ref msg);
                    return;
            }
        }

        #endregion

        #region DELEGATES

        public delegate void ScrollEventCallback(object sender, ScrollEventArgs e);
        
        #endregion

        #region FIELDS

        private const       int         WmSetCursor = 0x0020;

        private static      CriticalLock
                                        syncLock; /* sync object */
        private static      ScrollPanel2[]
                                        instances;

        private             int         waitCount;
        private             Cursor      savedCursor = Cursors.Default;
        private             Cursor      currentCursor = Cursors.Default;
        private             bool        initializing = true;
        private             bool        activateOnClick = true;
        private             bool        acceptRightClick;
        private             bool        displayed = true;
        private             bool        enabled = true;
        private             CachedScrollBar
                                        scrollBar;
        private             int         minimum;
        private             int         maximum;
        private             int         largeStep = 10;
        private             int         repeatTime = 5;
        private             int         smallStep = 1;
        private             int         layoutDepth;
        private             MouseEventArgs
                                        lastMouse = new MouseEventArgs(MouseButtons.Left, 1, -1, -1, 0);

        #endregion
    }
