using System;
using System.Drawing;
using System.Windows.Forms;

/// <summary>Это&#151;панель&#44; которую можно вкладывать в другие панели</summary>
internal sealed class CachedPanel : Panel, IDisplayable, ICursorStack, IAnchorable, IKeyHandler, IClickable, IControlElement, IMenuHost, IDockHost
{
static CriticalLock registryLock;//Для синхронизации
static CachedPanel[] registry;
IControlElement activeElement;//Активный элемент
int waitCount;//Ожидание
TextLabel[] labels;
TextButton[] buttons;
IPointerTarget[] pointerTargets;
IControlElement[] elements;
IKeyHandler[] keyHandlers;
IStyledElement[] styledElements;
IPointProbe[] pointProbes;
bool hasLogo;//Логотип
bool visibleFlag=true;//Видимость
bool activeFlag=true;//Активность
int contentWidth;//Ширина активных элементов
int contentHeight;//Высота активных элементов
bool updatingSpace;//Захват метода Update_Control_Space
int widthPadding;//Поправка ширины
int heightPadding;//Поправка высоты
int suspendCount;//Приостановка
Cursor savedCursor=Cursors.Default;//Курсор
Cursor currentCursor=Cursors.Default;//Постоянный для прозрачного выполнения
PooledBitmap background;//Цвет
bool renderable=true;//Не блокирован
bool hideWhenLocked=true;//Прячется при блокировании
int setupSuspendCount;//Приостановка для полёта
MouseEventArgs lastMouse=new MouseEventArgs(MouseButtons.Left,1,-1,-1,0);//Сообщение о мыши

/// <summary>
/// The registry starts with 1024 empty slots and grows in steps of the same size.
/// </summary>
static CachedPanel()
{
 registryLock=new CriticalLock();//Для синхронизации
 registry=new CachedPanel[1024];//Для разрешения слежения в отладчике и типа того
 for(int i=0;i<registry.Length;i++)
 {
  registry[i]=null;
 }
}//встроенный конструктор
internal static CachedPanel Create(IControlElement parent,Point location)
{
return CreateAndAttach(parent,location,0,0,true,true,true,false);
}//Create
internal static CachedPanel Create(IControlElement parent,Point location,int widthPadding,int heightPadding)
{
return CreateAndAttach(parent,location,widthPadding,heightPadding,true,true,true,false);
}//Create
internal static CachedPanel Create(IControlElement parent,Point location,int widthPadding,int heightPadding,bool enabled)
{
return CreateAndAttach(parent,location,widthPadding,heightPadding,enabled,true,true,false);
}//Create
internal static CachedPanel Create(IControlElement parent,Point location,int widthPadding,int heightPadding,bool enabled,bool visible)
{
return CreateAndAttach(parent,location,widthPadding,heightPadding,enabled,visible,true,false);
}//Create
internal static CachedPanel Create(IControlElement parent,Point location,int widthPadding,int heightPadding,bool enabled,bool visible,bool hideWhenLocked)
{
return CreateAndAttach(parent,location,widthPadding,heightPadding,enabled,visible,hideWhenLocked,false);
}//Create
/// <summary>
/// The parent is checked before the panel is built, so a null parent leaves no half-made panel
/// behind. The new panel then attaches itself to the parent through SetParent.
/// </summary>
internal static CachedPanel CreateAndAttach(IControlElement parent,Point location,int widthPadding,int heightPadding,bool enabled,bool visible,bool hideWhenLocked,bool hasLogo)
{
CachedPanel panel=null;
if(parent==null)
throw new InvalidArgumentException();
panel=new CachedPanel(location,widthPadding,heightPadding,enabled,visible,hideWhenLocked,hasLogo);
parent.SetParent(panel);
return panel;
}//CreateAndAttach
/// <summary>Конструктор без родителя</summary>
CachedPanel(Point location,int widthPadding,int heightPadding,bool enabled,bool visible,bool hideWhenLocked,bool hasLogo)
{
 // Padding must be zero or more. It is added straight onto the content extent.
 if(widthPadding<0)
  throw new InvalidArgumentException();
 if(heightPadding<0)
  throw new InvalidArgumentException();
 this.widthPadding=widthPadding;//Поправка ширины
 this.heightPadding=heightPadding;//Поправка высоты
 // The setup suspension stays held until Render, so the many setters below do not each trigger a
 // size recalculation.
 BeginSuspend();//Пошла настройка
 SetStyle(ControlStyles.UserPaint,true);
 SetStyle(ControlStyles.AllPaintingInWmPaint,true);
 DoubleBuffered=true;
 AutoSize=false;
 AutoScroll=false;
 BackColor=Color.White;
 background=StripCache.GetColorBar(Color.White);
 Margin=new Padding(0);
 BorderStyle=BorderStyle.None;
 SetLocation(location);
 SetSize(new Size(1,1));
 SetVisible(enabled);
 SetEnabled(visible);
 this.hideWhenLocked=hideWhenLocked;
 this.hasLogo=hasLogo;
 Register(this);
}//CachedPanel(Point,int,int,bool,bool,bool,bool)
/// <summary>Внесение этого элемента в коллекцию элементов</summary>
static void Register(CachedPanel panel)//Сначала null для внутренних вызовов
{
 int lockToken=0;
 CachedPanel[] oldRegistry=null;
 if(panel==null)
  throw new InvalidArgumentException();
 try
 {//По попытке
  // The loop spins until TryEnter returns a nonzero token. That token must be passed back to Exit.
  do{registryLock.TryEnter(ref lockToken);}while(lockToken==0);//Захват
  for(int i=0;i<registry.Length;i++)//Нельзя допустить &#40;хотя бы в этом месте&#41; двойного внесения
  {
   if(registry[i]==panel)
    throw new InvalidStateException();
  }
  for(int i=0;i<registry.Length;i++)//Попытка вставки в свободное место
  {
   if(registry[i]==null)
   {
    registry[i]=panel;
    registryLock.Exit(lockToken);//Освобождение
    return;//Досрочный выход
   }
  }
  oldRegistry=registry;//Для копирования
  registry=new CachedPanel[oldRegistry.Length+1024];//Новый по размеру массив
  for(int i=0;i<oldRegistry.Length;i++)//Копирование старых элементов
  {
   registry[i]=oldRegistry[i];
   oldRegistry[i]=null;
  }
  registry[oldRegistry.Length]=panel;//Внесение первого нового элемента
  for(int i=oldRegistry.Length+1;i<registry.Length;i++)//Зачищение остальных новых элементов
  {
   registry[i]=null;
  }
  oldRegistry=null;//Для сборки мусора
  registryLock.Exit(lockToken);//Освобождение
 }//По попытке
 catch(Exception)
 {
  if(lockToken!=0)//Если захват выполнен
  {
   registryLock.Exit(lockToken);//Освобождение
  }//Если захват выполнен
 }//По ошибке
}//Register(CachedPanel)
public new Point Location()
{
return base.Location;
}//Location
public Size ElementSize()
{
return Size;
}//ElementSize
public void SetLocation(Point location)
{
base.Location=location;
}//SetLocation
public void SetSize(Size size)
{
 // Changing the size is wrapped in a suspend and resume pair, and Arrange recomputes the content
 // space only when this is the outermost suspension.
 if(size.Width!=Width() || size.Height!=Height())
 {
  Show();
  SetLeft(size.Width);
  SetTop(size.Height);
  Arrange();
 }
}//SetSize
public void SetLeft(int width)
{
if(width<1)
 throw new InvalidArgumentException();
base.Width=width;
}//SetLeft
public void SetTop(int height)
{
if(height<1)
 throw new InvalidArgumentException();
base.Height=height;
}//SetTop
public new int Width()
{
return base.Width;
}//Width
public new int Height()
{
return base.Height;
}//Height
public bool IsPressed()
{
return visibleFlag;
}//IsPressed
public void Deactivate()
{
if(visibleFlag==false)
{
visibleFlag=true;
Visible=true;
}
}//MakeVisible
public void Reset()
{
if(visibleFlag==true)
{
visibleFlag=false;
Visible=false;
}
}//Reset
public void Activate()
{
 if(IsPressed()==false)
 {
Deactivate();//Видимость
 }
 else
 {
Reset();//Невидимость
 }
}//Activate
public void SetEnabled(bool value)
{
 if(value==true)
 {
Deactivate();//Видимость
 }
 else
 {
Reset();//Невидимость
 }
}//SetEnabled
public bool IsEnabled()
{
return Enabled;
}//IsEnabled
public bool IsActive()
{
return Visible;
}//IsShown
public bool IsDragging()
{
return activeFlag;
}//IsDragging
public void BeginDrag()
{
if(activeFlag==false)
{
activeFlag=true;
Enabled=true;
}
}//BeginDrag
public void EndDrag()
{
if(activeFlag==true)
{
activeFlag=false;
Enabled=false;
}
}//EndDrag
public void Collapse()
{
 if(IsDragging()==false)
 {
BeginDrag();//Активность
 }
 else
 {
EndDrag();//Неактивность
 }
}//Collapse
public void SetVisible(bool value)
{
 if(value==true)
 {
BeginDrag();//Активность
 }
 else
 {
EndDrag();//Неактивность
 }
}//SetVisible
void UpdateControlSpace()//Перебирает активные вложенные панели и обновляет с их учётом ширину и высоту&#44; считая от левого верхнего угла
{
 int newContentWidth=0;//Для новой ширины активных панелей
 int newContentHeight=0;//Для новой высоты активных панелей
 int newWidth=0;//Для новой ширины панели
 int newHeight=0;//Для новой высоты панели
 // The loop stops only after two passes in a row see no change. One extra pass catches the case
 // where resizing this panel makes children move or resize, which changes the content extent
 // again.
 bool extraPass=false;//Для разрешения повторения на конец метода для случая&#44; что ширина или высота панели&#44; вычисленные до изменения ширины или высоты активных панелей&#44; сделались меньше ширины или высоты панелей&#44; посчитанных потом
 bool changed;//Для выхода из цикла
 // Nothing is recomputed while the panel is hidden, inside a setup suspension, or already
 // recomputing. The updatingSpace flag keeps the size and child events fired by SetSize from
 // re-entering this method.
 if(IsPressed()==true && IsActive()==true && setupSuspendCount==0 && updatingSpace==false)
 {
  // Show and Arrange bracket the loop so layout stays suspended while sizes settle. Arrange checks
  // updatingSpace, so it will not start this method again.
  updatingSpace=true;//Захват
  Show();//Блокировка
  do
  {//Цикл для пересчитывания размера панели
   changed=false;
   newContentWidth=0;
   newContentHeight=0;
   if(elements!=null && elements.Length>0)
   {
    for(int i=0;i<elements.Length;i++)//Перебор вложенных панелей
    {
     if(elements[i].IsPressed()==true)
     {
      if(elements[i].Location().X+elements[i].Width()>newContentWidth)
       newContentWidth=elements[i].Location().X+elements[i].Width();
      if(elements[i].Location().Y+elements[i].Height()>newContentHeight)
       newContentHeight=elements[i].Location().Y+elements[i].Height();
     }
    }//Перебор вложенных панелей
   }
   if(contentWidth!=newContentWidth)//Если новая ширина активных панелей отличается от ширины активных панелей&#44; вычисленной до этого
   {
    contentWidth=newContentWidth;//Запоминание ширины активных панелей
    changed=true;//Запрос на выполнение цикла ещё раз
   }
   if(contentHeight!=newContentHeight)//Если новая высота активных панелей отличается от высоты активных панелей&#44; вычисленной до этого
   {
    contentHeight=newContentHeight;//Запоминание высоты активных панелей
    changed=true;//Запрос на выполнение цикла ещё раз
   }
   // Panel size is the right and bottom edge of the farthest visible child plus the padding. A
   // child at X 10 with width 40 and a widthPadding of 5 gives a width of 55.
   newWidth=contentWidth+widthPadding;//Вычисление ширины панели
   newHeight=contentHeight+heightPadding;//Вычисление высоты панели
   // The size is clamped to at least 1 by 1 because SetLeft and SetTop reject anything smaller.
   // For example, with no visible children and zero padding, 0 by 0 becomes 1 by 1.
   if(ElementSize()!=new Size(newWidth>1?newWidth:1,newHeight>1?newHeight:1))//Если новая ширина или высота панели отличаются от ширины или высоты панели&#44; вычисленной до этого
   {
    SetSize(new Size(newWidth>1?newWidth:1,newHeight>1?newHeight:1));//Запоминание ширины и высоты панели
    changed=true;//Запрос на выполнение цикла ещё раз
   }
   if(changed==false)//Если дополнительные вычисления не нужны
   {
    if(extraPass==true)//Если мы уже считали на один раз больше
    {
     break;//Выход из цикла
    }
    extraPass=true;//Включение права на один дополнительный раз
   }
   else//Если нужны дополнительные вычисления
   {
    extraPass=false;//Отключение права на один дополнительный раз
   }
  }while(true);//Цикл для пересчитывания размера панели
  Arrange();//Разблокировка
  updatingSpace=false;//Отпускание
 }//Если подконтрольное пространство работает
}//UpdateControlSpace
/// <summary>
/// Render releases the setup suspension that the constructor took, and it does so only once. After
/// it, renderable is false, and SetParent and OnControlAdded refuse new children.
/// </summary>
public void Render()
{
if(renderable==true)
{
 renderable=false;
 EndSuspend();
}
}//Render
public bool CanRender()
{
return renderable;
}//CanRender
/// <summary>
/// Setup suspension is counted apart from layout suspension. Only its first level takes a layout
/// suspension, and only its last release resizes the panel.
/// </summary>
internal void BeginSuspend()
{
 setupSuspendCount++;
 if(setupSuspendCount==1)
 {
  Show();
 }
}//BeginSuspend
internal void EndSuspend()
{
 setupSuspendCount--;
 if(setupSuspendCount<0)
  throw new InvalidStateException();
 if(setupSuspendCount==0)
 {
  UpdateControlSpace();
  Arrange();
 }
}//EndSuspend
protected sealed override void OnControlAdded(ControlEventArgs e)
{
 bool found=false;
 base.OnControlAdded(e);
 if(e.Control!=null)
 {
  if(e.Control is IControlElement)//Если вложен именно контрольный набор
  {
   if(renderable==false)
   {
    throw new InvalidStateException();
   }
   // These checks mirror the suspension rules in SetParent. A child whose depth does not match the
   // expected value was added by some other path than SetParent.
   if(suspendCount!=(e.Control as IControlElement).GetKind() && (e.Control is IDisplayable)==false)//Если был нарушен порядок вложения
   {
    throw new InvalidStateException();
   }
   if(suspendCount!=(e.Control as IControlElement).GetKind()-1 && e.Control is IDisplayable && (e.Control as IDisplayable).CanRender()==true)//Если был нарушен порядок вложения
   {
    throw new InvalidStateException();
   }
   if(suspendCount!=(e.Control as IControlElement).GetKind() && e.Control is IDisplayable && (e.Control as IDisplayable).CanRender()==false)//Если был нарушен порядок вложения
   {
    throw new InvalidStateException();
   }
   // Only children already recorded in elements get the resize, move and visibility subscriptions.
   // The recording happens in SetParent before Controls.Add triggers this handler.
   for(int i=0;i<elements.Length;i++)//Перебор вложенных панелей
   {
    if(e.Control==elements[i])//Если найден объект события
    {
     found=true;
     break;
    }
   }//Перебор вложенных панелей
   if(found==true)//Если найден объект события
   {
    e.Control.Resize+=new EventHandler(OnChildResize);//Подписка на событие о перемене размера
    e.Control.LocationChanged+=new EventHandler(OnChildLocationChanged);//Подписка на событие о переносе
    e.Control.VisibleChanged+=new EventHandler(OnChildVisibleChanged);//Подписка на событие о переключении видимости
    if(updatingSpace==false)//Если не захвачен метод Update_Control_Space
    {
	 UpdateControlSpace();//Обновление размера панели
    }
   }
  }//Если вложен именно контрольный набор
  else//Если был попытка вложения неправильным способом
  {
   // Any control that is not an IControlElement must come through SetParent and not through
   // Controls directly.
   throw new InvalidStateException();
  }
 }
}//OnControlAdded
/// <summary>Не вызывающая&#151;маскировочная перегрузка</summary>
protected sealed override void OnControlRemoved(ControlEventArgs e)
{
 // Removing a child is never allowed, so the element arrays and the event subscriptions stay in
 // step with Controls.
 throw new InvalidStateException();
}//OnControlRemoved
/// <summary>Для обработки события VisibleChanged у подконтрольных панелей</summary>
void OnChildVisibleChanged(object sender,System.EventArgs e)
{
 Control control=null;
 if(sender!=null)
 {
  if(sender is Control)
  {
   control=(Control)sender;
   if(control.Parent==this)//Если найден объект события
   {
    if(updatingSpace==false)//Если не захвачен метод Update_Control_Space
    {
	 UpdateControlSpace();//Обновление размера панели
    }
   }
  }
  else
  {
   throw new InvalidStateException();
  }
 }
 else
 {
  throw new InvalidStateException();
 }
}//OnChildVisibleChanged
/// <summary>Для обработки события Resize у подконтрольных панелей</summary>
void OnChildResize(object sender,System.EventArgs e)
{
 Control control=null;
 if(sender!=null)
 {
  if(sender is Control)
  {
   control=(Control)sender;
   if(control.Parent==this)//Если найден объект события
   {
    if(updatingSpace==false)//Если не захвачен метод Update_Control_Space
    {
	 UpdateControlSpace();//Обновление размера панели
    }
   }
  }
  else
  {
   throw new InvalidStateException();
  }
 }
 else
 {
  throw new InvalidStateException();
 }
}//OnChildResize
/// <summary>Для обработки события LocationChanged у подконтрольных панелей</summary>
void OnChildLocationChanged(object sender,System.EventArgs e)
{
 Control control=null;
 if(sender!=null)
 {
  if(sender is Control)
  {
   control=(Control)sender;
   if(control.Parent==this)//Если найден объект события
   {
    if(updatingSpace==false)//Если не захвачен метод Update_Control_Space
    {
	 UpdateControlSpace();//Обновление размера панели
    }
   }
  }
  else
  {
   throw new InvalidStateException();
  }
 }
 else
 {
  throw new InvalidStateException();
 }
}//OnChildLocationChanged
protected sealed override void OnSizeChanged(System.EventArgs e)
{
 base.OnSizeChanged(e);
 if(updatingSpace==false)//Если не захвачен метод Update_Control_Space
 {
  UpdateControlSpace();//Обновление размера панели
 }
}//OnSizeChanged
protected sealed override void OnVisibleChanged(System.EventArgs e)
{
 base.OnVisibleChanged(e);
 if(IsPressed()==true && updatingSpace==false)//Если панель видимая и метод Update_Control_Space не захвачен
 {
  UpdateControlSpace();//Обновление размера панели
 }
}//OnVisibleChanged
protected sealed override void OnMouseDown(MouseEventArgs e)
{
 // The press position is kept because OnClick may receive plain EventArgs without coordinates. The
 // value with -1 coordinates marks that no press is pending.
 lastMouse=new MouseEventArgs(e.Button,e.Clicks,e.X,e.Y,e.Delta);
 base.OnMouseDown(e);
}//OnMouseDown
protected sealed override void OnMouseUp(MouseEventArgs e)
{
 base.OnMouseUp(e);
 // The pending press is reset after the base handler runs, so a click raised during it can still
 // read the position.
 lastMouse=new MouseEventArgs(MouseButtons.Left,1,-1,-1,0);//Сообщение о мыши
}//OnMouseUp
protected sealed override void OnClick(System.EventArgs e)
{
 MouseEventArgs mouse=null;
 bool hit=false;
 Point point;
 point=new Point();
 bool handled=false;
 if(e is MouseEventArgs)
 {
  mouse=e as MouseEventArgs;
  point.X=mouse.X;
  point.Y=mouse.Y;
  // A right click only routes activation and never selects a child element.
  if(mouse.Button==MouseButtons.Right)
  {
   CollapsiblePanel.RouteActivation(this,ref handled);
   return;
  }
 }
 else
 {
  // A click with no coordinates and no recorded press has no point to test, so it throws.
  if(lastMouse.X>=0 && lastMouse.Y>=0)
  {
   point.X=lastMouse.X;
   point.Y=lastMouse.Y;
   if(lastMouse.Button==MouseButtons.Right)
   {
    CollapsiblePanel.RouteActivation(this,ref handled);
    return;
   } 
  }
  else
   throw new InvalidStateException();
 }
 // Hit testing runs in a fixed priority: buttons, texts, labels, images, then menu images. The
 // first hit becomes the active element. If nothing is hit, the panel itself becomes active.
 CollapsiblePanel.RouteActivation(this,ref handled);
 hit=false;
 if(buttons!=null)//Если есть подходящие кнопки
 {
  for(int i=0;i<buttons.Length;i++)//Перебор кнопок
  {
   hit=buttons[i].TryClick(point);
   if(hit)
   {
    activeElement=buttons[i];
    return;
   }
  }//Перебор кнопок
 }//Если есть подходящие кнопки
 hit=false;
 if(pointerTargets!=null)//Если есть подходящие тексты
 {
  for(int i=0;i<pointerTargets.Length;i++)//Перебор текстов
  {
   hit=pointerTargets[i].IsHit(point);
   if(hit)
   {
    activeElement=pointerTargets[i];
    return;
   }
  }//Перебор текстов
 }//Если есть подходящие тексты
 hit=false;
 if(labels!=null)//Если есть подходящие иконки
 {
  for(int i=0;i<labels.Length;i++)//Перебор иконок
  {
   hit=labels[i].HitTest(point);
   if(hit)
   {
    activeElement=labels[i];
    return;
   }
  }//Перебор иконок
 }//Если есть подходящие иконки
 hit=false;
 if(pointProbes!=null)//Если есть подходящие картинки
 {
  for(int i=0;i<pointProbes.Length;i++)//Перебор картинок
  {
   hit=pointProbes[i].AcceptsPoint(point);
   if(hit)
   {
    activeElement=pointProbes[i];
    return;
   }
  }//Перебор картинок
 }//Если есть подходящие картинки
 hit=false;
 if(styledElements!=null)//Если есть подходящие картинки пунктов меню
 {
  for(int i=0;i<styledElements.Length;i++)//Перебор картинок пунктов меню
  {
   hit=styledElements[i].AcceptsPointer(point);
   if(hit)
   {
    activeElement=styledElements[i];
    return;
   }
  }//Перебор картинок пунктов меню
 }//Если есть подходящие картинки пунктов меню
 activeElement=this;//Что будет делаться по умолчанию?
}//OnClick
protected sealed override void OnDoubleClick(System.EventArgs e)
{
 MouseEventArgs mouse=null;
 bool hit=false;
 Point point;
 point=new Point();
 if(e is MouseEventArgs)
 {
  mouse=e as MouseEventArgs;
  point.X=mouse.X;
  point.Y=mouse.Y;
  if(mouse.Button==MouseButtons.Right)
  {
   return;
  }
 }
 else
 {
  if(lastMouse.X>=0 && lastMouse.Y>=0)
  {
   point.X=lastMouse.X;
   point.Y=lastMouse.Y;
   if(lastMouse.Button==MouseButtons.Right)
   {
    return;
   } 
  }
  else
   throw new InvalidStateException();
 }
 hit=false;
 if(buttons!=null)//Если есть подходящие кнопки
 {
  for(int i=0;i<buttons.Length;i++)//Перебор кнопок
  {
   hit=buttons[i].TryClick(point);
   if(hit)
   {
    activeElement=buttons[i];
    return;
   }
  }//Перебор кнопок
 }//Если есть подходящие кнопки
 hit=false;
 if(pointerTargets!=null)//Если есть подходящие тексты
 {
  for(int i=0;i<pointerTargets.Length;i++)//Перебор текстов
  {
   // On a double click, the text that is already active is tested with IsOver and the others with
   // IsHit, so the active one can keep focus under a looser test.
   if(activeElement==pointerTargets[i])
   {
    hit=pointerTargets[i].IsOver(point);
   }
   else
   {
    hit=pointerTargets[i].IsHit(point);
   }
   if(hit)
   {
    activeElement=pointerTargets[i];
    return;
   }
  }//Перебор текстов
 }//Если есть подходящие тексты
 hit=false;
 if(labels!=null)//Если есть подходящие иконки
 {
  for(int i=0;i<labels.Length;i++)//Перебор иконок
  {
   hit=labels[i].HitTest(point);
   if(hit)
   {
    activeElement=labels[i];
    return;
   }
  }//Перебор иконок
 }//Если есть подходящие иконки
 hit=false;
 if(pointProbes!=null)//Если есть подходящие картинки
 {
  for(int i=0;i<pointProbes.Length;i++)//Перебор картинок
  {
   hit=pointProbes[i].AcceptsPoint(point);
   if(hit)
   {
    activeElement=pointProbes[i];
    return;
   }
  }//Перебор картинок
 }//Если есть подходящие картинки
 hit=false;
 if(styledElements!=null)//Если есть подходящие картинки пунктов меню
 {
  for(int i=0;i<styledElements.Length;i++)//Перебор картинок пунктов меню
  {
   hit=styledElements[i].AcceptsPointer(point);
   if(hit)
   {
    activeElement=styledElements[i];
    return;
   }
  }//Перебор картинок пунктов меню
 }//Если есть подходящие картинки
 activeElement=this;//Что будет делаться по умолчанию?
}//OnDoubleClick
/// <summary>
/// The element must already be one of this panel's menu images; otherwise this throws. refreshAll
/// recomputes the size and repaints the whole panel instead of just the element's rectangle.
/// </summary>
public void AttachMenu(IStyledElement element,bool refreshAll)
{
 bool found=false;
 if(styledElements==null || styledElements.Length==0)//Если не было вложено картинок пунктов меню
  throw new InvalidStateException();
 for(int i=0;i<styledElements.Length;i++)
 {
  if(styledElements[i]==element)
  {
   found=true;
   break;
  }
 }
 if(found==false)
  throw new InvalidStateException();
 // A suspended panel neither resizes nor repaints here. The Arrange call that ends the suspension
 // does both.
 if(suspendCount==0)//Если контрольный набор не приостановлен
 {
  if(updatingSpace==false)//Если не захвачен метод Update_Control_Space
  {
   if(refreshAll==true)//Если нужно выяснить&#44; хватит ли места на одном контрольном наборе
   {
    UpdateControlSpace();//Корректировка размера панели
   }
  }
  // Repainting is skipped when the parent's own layout is suspended, because the parent's Arrange
  // will invalidate it anyway.
  if(visibleFlag && IsActive() && Parent!=null && (Parent as IControlElement).GetKind()==0)//Если панель и её родитель видимые
  {
   // Only elements that overlap the panel horizontally cause a repaint. Their vertical overlap is
   // not checked.
   if(element.Location().X+element.Width()>0)//Если картинка пункта меню не залезает на ширину за левую границу панели
   {
    if(element.Location().X<Width())//Если картинка пункта меню не выходит за правую границу панели
    {
     if(refreshAll==true)//Если нужно обновить всю панель
     {
      Invalidate();
     }
     else
     {
      Invalidate(new Rectangle(element.Location().X,element.Location().Y,element.Width(),element.Height()));
     }
    }
   }
  }
 }
}//AttachMenu
/// <summary>
/// Same rules as AttachMenu, applied to images.
/// </summary>
public new void Dock(IPointProbe element,bool refreshAll)
{
 bool found=false;
 if(pointProbes==null || pointProbes.Length==0)//Если не было вложено картинок
  throw new InvalidStateException();
 for(int i=0;i<pointProbes.Length;i++)
 {
  if(pointProbes[i]==element)
  {
   found=true;
   break;
  }
 }
 if(found==false)
  throw new InvalidStateException();
 if(suspendCount==0)//Если контрольный набор не приостановлен
 {
  if(updatingSpace==false)//Если не захвачен метод Update_Control_Space
  {
   if(refreshAll==true)//Если нужно выяснить&#44; хватит ли места на одном контрольном наборе
   {
    UpdateControlSpace();//Корректировка размера панели
   }
  }
  if(visibleFlag && IsActive() && Parent!=null && (Parent as IControlElement).GetKind()==0)//Если панель и её родитель видимые
  {
   if(element.Location().X+element.Width()>0)//Если картинка не залезает на ширину за левую границу панели
   {
    if(element.Location().X<Width())//Если картинка не выходит за правую границу панели
    {
     if(refreshAll==true)//Если нужно обновить всю панель
     {
      Invalidate();
     }
     else
     {
      Invalidate(new Rectangle(element.Location().X,element.Location().Y,element.Width(),element.Height()));
     }
    }
   }
  }
 }
}//Dock
/// <summary>
/// Same rules as AttachMenu, applied to labels.
/// </summary>
public new void Anchor(TextLabel label,bool refreshAll)
{
 bool found=false;
 if(labels==null || labels.Length==0)//Если не было вложено иконок
  throw new InvalidStateException();
 for(int i=0;i<labels.Length;i++)
 {
  if(labels[i]==label)
  {
   found=true;
   break;
  }
 }
 if(found==false)
  throw new InvalidStateException();
 if(suspendCount==0)//Если контрольный набор не приостановлен
 {
  if(updatingSpace==false)//Если не захвачен метод Update_Control_Space
  {
   if(refreshAll==true)//Если нужно выяснить&#44; хватит ли места на одном контрольном наборе
   {
    UpdateControlSpace();//Корректировка размера панели
   }
  }
  if(visibleFlag && IsActive() && Parent!=null && (Parent as IControlElement).GetKind()==0)//Если панель и её родитель видимые
  {
   if(label.Location().X+label.Width()>0)//Если иконка не залезает на ширину за левую границу панели
   {
    if(label.Location().X<Width())//Если иконка не выходит за правую границу панели
    {
     if(refreshAll==true)//Если нужно обновить всю панель
     {
      Invalidate();
     }
     else
     {
      Invalidate(new Rectangle(label.Location().X,label.Location().Y,label.Width(),label.Height()));
     }
    }
   }
  }
 }
}//Anchor
/// <summary>
/// Same rules as AttachMenu, applied to texts.
/// </summary>
public void SetHitTarget(IPointerTarget target,bool refreshAll)
{
 bool found=false;
 if(pointerTargets==null || pointerTargets.Length==0)//Если не было вложено текстов
  throw new InvalidStateException();
 for(int i=0;i<pointerTargets.Length;i++)
 {
  if(pointerTargets[i]==target)
  {
   found=true;
   break;
  }
 }
 if(found==false)
  throw new InvalidStateException();
 if(suspendCount==0)//Если контрольный набор не приостановлен
 {
  if(updatingSpace==false)//Если не захвачен метод Update_Control_Space
  {
   if(refreshAll==true)//Если нужно выяснить&#44; хватит ли места на одном контрольном наборе
   {
    UpdateControlSpace();//Корректировка размера панели
   }
  }
  if(visibleFlag && IsActive() && Parent!=null && (Parent as IControlElement).GetKind()==0)//Если панель и её родитель видимые
  {
   if(target.Location().X+target.Width()>0)//Если текст не залезает на ширину за левую границу панели
   {
    if(target.Location().X<Width())//Если текст не выходит за правую границу панели
    {
     if(refreshAll==true)//Если нужно обновить всю панель
     {
      Invalidate();
     }
     else
     {
      Invalidate(new Rectangle(target.Location().X,target.Location().Y,target.Width(),target.Height()));
     }
    }
   }
  }
 }
}//SetHitTarget
/// <summary>
/// Same rules as AttachMenu, applied to buttons.
/// </summary>
public void ProcessKeyState(TextButton button,bool refreshAll)
{
 bool found=false;
 if(buttons==null || buttons.Length==0)//Если не было вложено кнопок
  throw new InvalidStateException();
 for(int i=0;i<buttons.Length;i++)
 {
  if(buttons[i]==button)
  {
   found=true;
   break;
  }
 }
 if(found==false)
  throw new InvalidStateException();
 if(suspendCount==0)//Если контрольный набор не приостановлен
 {
  if(updatingSpace==false)//Если не захвачен метод Update_Control_Space
  {
   if(refreshAll==true)//Если нужно выяснить&#44; хватит ли места на одном контрольном наборе
   {
    UpdateControlSpace();//Корректировка размера панели
   }
  }
  if(visibleFlag && IsActive() && Parent!=null && (Parent as IControlElement).GetKind()==0)//Если панель и её родитель видимые
  {
   if(button.Location().X+button.Width()>0)//Если кнопка не залезает на ширину за левую границу панели
   {
    if(button.Location().X<Width())//Если кнопка не выходит за правую границу панели
    {
     if(refreshAll==true)//Если нужно обновить всю панель
     {
      Invalidate();
     }
     else
     {
      Invalidate(new Rectangle(button.Location().X,button.Location().Y,button.Width(),button.Height()));
     }
    }
   }
  }
 }
}//ProcessKeyState
/// <summary>
/// Suspension nests. Only the first level calls SuspendLayout. Every call is passed down to all
/// child elements, so the whole subtree stays at the same depth.
/// </summary>
public new void Show()
{
 suspendCount++;
 if(suspendCount==1)
 {
  SuspendLayout();
 }
 if(elements!=null)
 {
  for(int i=0;i<elements.Length;i++)
  {
   elements[i].Show();
  }
 }
}//Show
/// <summary>
/// This must pair with exactly one earlier Show; going below zero throws. On reaching zero, the
/// space is recomputed before ResumeLayout so that layout runs once with the final size. Children
/// are resumed after this panel.
/// </summary>
public void Arrange()
{
 suspendCount--;
 if(suspendCount<0)
  throw new InvalidStateException();
 if(suspendCount==0 && updatingSpace==false)//Если метод Update_Control_Space не захвачен
 {
  UpdateControlSpace();//Обновление размера панели
 }
 if(suspendCount==0)
 {
  ResumeLayout(true);
  if(visibleFlag && IsActive() && Parent!=null && (Parent as IControlElement).GetKind()==0)//Если панель и её родитель видимые
  {
   Invalidate();
  }
 }
 if(elements!=null)
 {
  for(int i=0;i<elements.Length;i++)
  {
   elements[i].Arrange();
  }
 }
}//Arrange
public void Draw(Graphics graphics,Rectangle clip)
{
}//Draw
public void SetParent(IControlElement element)
{
 TextLabel[] oldLabels=null;
 TextButton[] oldButtons=null;
 IControlElement[] oldElements=null;
 IKeyHandler[] oldKeyHandlers=null;
 IPointerTarget[] oldPointerTargets=null;
 IStyledElement[] oldStyledElements=null;
 IPointProbe[] oldPointProbes=null;
 int difference=0;
 int extraSuspend=0;
 if(element==null)//Если задана пустая ссылка
 {
  throw new InvalidArgumentException();
 }
 if(renderable==false)
 {
  throw new InvalidStateException();
 }
 // The arrays grow one slot at a time by copying. Adding n children therefore costs O(n²) copies,
 // which is acceptable for the small number of children a panel holds.
 if(elements==null)//Если подконтрольного пространства не имеется
 {
  elements=new IControlElement[1];
  elements[0]=element;
 }
 else//Если подконтрольное пространство имеется
 {
  oldElements=elements;
  elements=new IControlElement[oldElements.Length+1];
  for(int i=0;i<oldElements.Length;i++)
  {
   elements[i]=oldElements[i];
  }
  oldElements=null;
  elements[elements.Length-1]=element;
 }
 // Key handlers get a separate list, so a child can both receive shortcut keys and also sit in one
 // of the typed arrays below.
 if(element is IKeyHandler)//Если это виджет с принудительной навигацией
 {
  if(keyHandlers==null)//Если подконтрольное пространство с принудительной навигацией не имеется
  {
   keyHandlers=new IKeyHandler[1];
   keyHandlers[0]=(element as IKeyHandler);
  }
  else//Если подконтрольное пространство с принудительной навигацией имеется
  {
   oldKeyHandlers=keyHandlers;
   keyHandlers=new IKeyHandler[oldKeyHandlers.Length+1];
   for(int i=0;i<oldKeyHandlers.Length;i++)
   {
    keyHandlers[i]=oldKeyHandlers[i];
   }
   oldKeyHandlers=null;
   keyHandlers[keyHandlers.Length-1]=(element as IKeyHandler);
  }
 }//Если это виджет с принудительной навигацией
 // An IDisplayable that can still render holds its own setup suspension, which is why it needs one
 // level more than this panel.
 if(element is IDisplayable && (element as IDisplayable).CanRender()==true)//Если добавляется инвертирующий виджет
 {
  extraSuspend=1;
 }
 // A new child must carry the same suspension depth as this panel, plus one if it is an
 // IDisplayable that can still render. That one extra level is released later by its Render call.
 // Missing levels are made up with Show calls. A child that is already deeper is rejected, because
 // the count can only be raised here.
 if(suspendCount+extraSuspend!=element.GetKind())//Если нужно выравнять приостановку
 {
  difference=suspendCount+extraSuspend-element.GetKind();
  if(difference>0)//Если была недостатыча приостановок
  {
   for(int i=0;i<difference;i++)
   {
    element.Show();
   }
  }
  else//Если была переизбыточность приостановок
  {
   throw new InvalidStateException();
  }
 }
 // In the same way, the child's wait depth is raised to match this panel's by calling Update. This
 // lets every Repaint cascade down and unwind both levels together.
 if(waitCount!=element.GetLayer())//Если нужно выравнять ожидания
 {
  difference=waitCount-element.GetLayer();
  if(difference>0)//Если была недостатыча ожиданий
  {
   for(int i=0;i<difference;i++)
   {
    element.Update();
   }
  }
  else//Если была переизбыточность ожиданий
  {
   throw new InvalidStateException();
  }
 }//Если нужно выравнять ожидания
 // Each child goes into exactly one typed array, checked in this order. A child matching more than
 // one type ends up only in the first matching branch, and it is then painted and hit-tested only
 // as that type.
 if(element is TextLabel)//Если это иконка
 {
  if(labels==null)//Если подконтрольного пространства для иконок не имеется
  {
   labels=new TextLabel[1];
   labels[0]=(element as TextLabel);
  }
  else//Если подконтрольное пространство для иконок имеется
  {
   oldLabels=labels;
   labels=new TextLabel[oldLabels.Length+1];
   for(int i=0;i<oldLabels.Length;i++)
   {
    labels[i]=oldLabels[i];
   }
   oldLabels=null;
   labels[labels.Length-1]=(element as TextLabel);
  }
 }
 else if(element is TextButton)//Если это кнопка
 {
  if(buttons==null)//Если подконтрольного пространства для кнопок не имеется
  {
   buttons=new TextButton[1];
   buttons[0]=(element as TextButton);
  }
  else//Если подконтрольное пространство для кнопок имеется
  {
   oldButtons=buttons;
   buttons=new TextButton[oldButtons.Length+1];
   for(int i=0;i<oldButtons.Length;i++)
   {
    buttons[i]=oldButtons[i];
   }
   oldButtons=null;
   buttons[buttons.Length-1]=(element as TextButton);
  }
 }
 else if(element is IPointerTarget)//Если это текст
 {
  if(pointerTargets==null)//Если подконтрольного пространства для текстов не имеется
  {
   pointerTargets=new IPointerTarget[1];
   pointerTargets[0]=(element as IPointerTarget);
  }
  else//Если подконтрольное пространство для текстов имеется
  {
   oldPointerTargets=pointerTargets;
   pointerTargets=new IPointerTarget[oldPointerTargets.Length+1];
   for(int i=0;i<oldPointerTargets.Length;i++)
   {
    pointerTargets[i]=oldPointerTargets[i];
   }
   oldPointerTargets=null;
   pointerTargets[pointerTargets.Length-1]=(element as IPointerTarget);
  }
 }
 else if(element is IStyledElement)//Если это рисунок для пункта меню
 {
  if(styledElements==null)//Если подконтрольного пространства для рисунков для пунктов меню не имеется
  {
   styledElements=new IStyledElement[1];
   styledElements[0]=(element as IStyledElement);
  }
  else//Если подконтрольное пространство для рисунков пунктов меню имеется
  {
   oldStyledElements=styledElements;
   styledElements=new IStyledElement[oldStyledElements.Length+1];
   for(int i=0;i<oldStyledElements.Length;i++)
   {
    styledElements[i]=oldStyledElements[i];
   }
   oldStyledElements=null;
   styledElements[styledElements.Length-1]=(element as IStyledElement);
  }
 }
 else if(element is IPointProbe)//Если это рисунок
 {
  if(pointProbes==null)//Если подконтрольного пространства для рисунков не имеется
  {
   pointProbes=new IPointProbe[1];
   pointProbes[0]=(element as IPointProbe);
  }
  else//Если подконтрольное пространство для рисунков имеется
  {
   oldPointProbes=pointProbes;
   pointProbes=new IPointProbe[oldPointProbes.Length+1];
   for(int i=0;i<oldPointProbes.Length;i++)
   {
    pointProbes[i]=oldPointProbes[i];
   }
   oldPointProbes=null;
   pointProbes[pointProbes.Length-1]=(element as IPointProbe);
  }
 }
 else if(element is System.Windows.Forms.Control)//Если просто панель&#44; без особого смысла
 {
  Controls.Add(element as System.Windows.Forms.Control);
 }
 else//Если был неправильный аргумент
 {
  throw new InvalidStateException();
 }
}//SetParent
/// <summary>
/// All drawing happens here in a fixed order, with later kinds drawn over earlier ones. Nothing is
/// drawn while layout is suspended.
/// </summary>
protected sealed override void OnPaint(PaintEventArgs e)
{
 if(suspendCount==0 && visibleFlag && IsActive())//Если контрольный набор или его родитель видим&#44; и нет препятсвий для прорисовывания
 {
  if(background!=null)
  {
   StripCache.DrawTiled(e.Graphics,e.ClipRectangle,background,0,0,Width(),Height());//Заливка фона тем же цветом&#44; как у панели Компонента
  }
  if(pointerTargets!=null)//Если имеются вложенные тексты
  {
   for(int i=0;i<pointerTargets.Length;i++)
   {
    pointerTargets[i].Draw(e.Graphics,e.ClipRectangle);
   }
  }
  if(labels!=null)//Если имеются иконки
  {
   for(int i=0;i<labels.Length;i++)
   {
    labels[i].Draw(e.Graphics,e.ClipRectangle);
   }
  }
  if(buttons!=null)//Если имеются вложенные кнопки
  {
   for(int i=0;i<buttons.Length;i++)
   {
    buttons[i].Draw(e.Graphics,e.ClipRectangle);
   }
  }
  if(styledElements!=null)//Если имеются рисунки для пунктов меню
  {
   for(int i=0;i<styledElements.Length;i++)
   {
    styledElements[i].Draw(e.Graphics,e.ClipRectangle);
   }
  }
  if(pointProbes!=null)//Если имеются рисунки
  {
   for(int i=0;i<pointProbes.Length;i++)
   {
    pointProbes[i].Draw(e.Graphics,e.ClipRectangle);
   }
  }
 }
}//OnPaint
/// <summary>
/// The background is left empty on purpose, because OnPaint fills it. With AllPaintingInWmPaint and
/// double buffering set, this avoids flicker.
/// </summary>
protected sealed override void OnPaintBackground(System.Windows.Forms.PaintEventArgs e)
{
 //Пустота
}//OnPaintBackground
/// <summary>
/// The old color strip is handed back to StripCache before a new one is taken, so each panel holds
/// exactly one strip at a time.
/// </summary>
public void SetBackColor(Color color)
{
 if(BackColor!=color)
 {
  BackColor=color;
  StripCache.ReleaseColorBar(background);
  background=StripCache.GetColorBar(color);//Новый цвет как подложки с размером и позицией в полном окошке графоконтекста
  if(suspendCount==0 && visibleFlag && IsActive())//Если контрольный набор и родители видимы
  {
   Invalidate();//Переприсование всей панели компонента
  }
 }//Если цвет по прямому значению отличается
}//SetBackColor
public int GetKind()
{
return suspendCount;
}//GetSuspendCount
public bool IsLocked()
{
return false;
}//IsLocked
public bool IsReadOnly()
{
return false;
}//IsReadOnly
/// <summary>
/// Buttons get the first chance at a shortcut. The first handler that accepts the key stops the
/// search.
/// </summary>
public bool IsKeyHandled(System.Windows.Forms.Keys keys)
{
 if(buttons!=null)//Если есть кнопки
 {
  for(int i=0;i<buttons.Length;i++)
  {
   if(buttons[i].HandleKeyShortcut(keys)==true)//Если кнопка соответствует нажатой клавише
   {
    return true;
   }
  }
 }
 if(keyHandlers!=null)//Если есть принудительная навигация
 {
  for(int i=0;i<keyHandlers.Length;i++)
  {
   if(keyHandlers[i].IsKeyHandled(keys)==true)//Если при принудительной навигации обнаружилось соответствие клавиши для обработки
   {
    return true;
   }
  }
 }
 return false;
}//IsKeyHandled
/// <summary>
/// This starts a nested wait. Only the outermost level swaps in the wait cursor, keeping the
/// previous one in savedCursor. The cursor message sent here asks the window to apply it right
/// away, and the wait is passed down to every child.
/// </summary>
public new void Update()
{
 waitCount++;
 if(waitCount==1)
 {
  savedCursor=currentCursor;
  currentCursor=AppEnvironment.WaitCursor;
  // Reading Handle on a control without a window creates one in Windows Forms, so the comparison
  // ensures a handle exists before the message is sent.
  if(Handle!=IntPtr.Zero)//Если есть указатель дескриптора окна
  {
   NativeMethods.SendMessage(Handle,0X20,Handle,(IntPtr)1);
  }
 }
 if(elements!=null)
 {
  for(int i=0;i<elements.Length;i++)
  {
   elements[i].Update();
  }
 }
}//Update
/// <summary>
/// Children are unwound before this panel. The saved cursor comes back only when the depth returns
/// to zero, and an unmatched call throws.
/// </summary>
public void Repaint()
{
 waitCount--;
 if(waitCount<0)
  throw new InvalidStateException();
 if(elements!=null)
 {
  for(int i=0;i<elements.Length;i++)
  {
   elements[i].Repaint();
  }
 }
 if(waitCount==0)
 {
  currentCursor=savedCursor;
  if(Handle!=IntPtr.Zero)//Если есть указатель дескриптора окна
  {
   NativeMethods.SendMessage(Handle,0X20,Handle,(IntPtr)1);
  }
 }
}//Repaint
/// <summary>
/// During a wait, this returns the cursor that will come back afterwards, not the wait cursor.
/// </summary>
public Cursor GetCursor()
{
 if(currentCursor==AppEnvironment.WaitCursor)
 {
  return savedCursor;
 }
 else
 {
  return currentCursor;
 }
}//GetCursor
/// <summary>
/// While a wait is active, a new cursor is only stored and appears when the wait ends. The wait
/// cursor itself cannot be set here, so savedCursor never holds it.
/// </summary>
public void SetCursor(Cursor cursor)
{
 if(cursor==null)
  throw new InvalidArgumentException();
 if(cursor==AppEnvironment.WaitCursor)
  throw new InvalidArgumentException();
 if(currentCursor==AppEnvironment.WaitCursor)
 {
  savedCursor=cursor;
 }
 else
 {
  currentCursor=cursor;
  if(Handle!=IntPtr.Zero)//Если есть указатель дескриптора окна
  {
   NativeMethods.SendMessage(Handle,0X20,Handle,(IntPtr)1);
  }
 }
}//SetCursor
public int GetLayer()
{
return waitCount;
}//GetLayer
protected sealed override void WndProc(ref System.Windows.Forms.Message message)//Метод обработки системных сообщений Windows
{
 int msg=message.Msg;
 // On the cursor message, Cursor is synced from currentCursor before the base handler runs, so the
 // base handler applies the cursor chosen by the wait stack.
 if(msg==0X20)//Курсор мыши
 {
  if(Cursor!=currentCursor)
  {
   Cursor=currentCursor;
  }
  base.WndProc(ref message);
 }
 else
 {
  base.WndProc(ref message);
 }
}//WndProc
}//CachedPanel

/*Этот файл принадлежит версии: 1.84*/
